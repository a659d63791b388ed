/*
 * Supplies the attribute type that C# extension methods such as ToTimeStampMs need in order to
 * compile.
 */
namespace System.Runtime.CompilerServices
{
    public class ExtensionAttribute : Attribute
    {
    }
}
