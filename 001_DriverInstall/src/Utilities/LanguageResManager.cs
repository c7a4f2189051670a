namespace DriverInstall.Utilities
{
    /// <summary>
    /// 从程序资源（App.xaml 合并的语言字典）中读取字符串
    /// </summary>
    public static class LanguageResManager
    {
        public static string GetResourceValue(string ResourceName)
        {
            object resourceValue = null;
            try
            {
                if (System.Windows.Application.Current != null)
                {
                    resourceValue = System.Windows.Application.Current.TryFindResource(ResourceName);
                }
            }
            catch (System.Exception)
            {
                resourceValue = null;
            }

            if (resourceValue != null)
            {
                return resourceValue.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
