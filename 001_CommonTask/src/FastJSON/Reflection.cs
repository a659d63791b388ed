namespace FastJSON
{
    /// <summary>
    /// Compiled member accessors used by the cached member metadata in JSON.cs.
    /// </summary>
    internal sealed class Reflection
    {
        public delegate object GenericSetter(object target, object value);
        public delegate object GenericGetter(object obj);
    }
}
