namespace CommonTask.Util
{
    public static class StringUtil
    {
        /// <summary>
        /// 是否全为数字，空串为false
        /// </summary>
        public static bool IsDigits(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            foreach (char c in s)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
