/*
 * Gives one shared access point to three embedded resource sets: UI texts, tree icon file names,
 * and messages. The instance is created on the first getInstence call and reused after that. Text
 * and message lookups use the culture stored in the AppDomain under "Lang", while icon lookups do
 * not pass a culture. Page resource dictionaries are switched by mapping that same culture to a
 * XAML file.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ralviTo.Classes.ResManager
{
    public class ResourceHelper
    {
        static ResourceHelper _instence=null;
        ResourceManager resm;
        ResourceManager iconresm;
        ResourceManager mesResm;

        private ResourceHelper()
        {
            ReloadResource();
            ReloadNodeIconResource();
            ReloadMessageResource();
        }

        /// <summary>
        /// Creates the instance lazily on the first call. There is no lock around the creation.
        /// </summary>
        public static ResourceHelper getInstence()
        {
            if (_instence == null)
            {
                _instence = new ResourceHelper();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// 重新初始化语音资源。
        /// </summary>
        private void ReloadResource()
        {
                resm = new ResourceManager("ralviTo.Resource.Langs.ResourceUIComName", Assembly.GetExecutingAssembly());
        }

        private void ReloadNodeIconResource()
        {
            iconresm = new ResourceManager("ralviTo.Resource.Langs.ResourceUIIcon", Assembly.GetExecutingAssembly());
        }

        private void ReloadMessageResource()
        {
            mesResm = new ResourceManager("ralviTo.Resource.Langs.Messages", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// 通过从app的属性上获取key对应的文本。
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string GetKeyValues(string Key)
        {
            // If "Lang" has not been set, lang is null, and ResourceManager then uses the current
            // UI culture.
            System.Globalization.CultureInfo lang = (System.Globalization.CultureInfo)AppDomain.CurrentDomain.GetData("Lang");
            return resm.GetString(Key, lang);
        }

        public string GetIconKeyValues(string Key)
        {
            // No culture is passed, so icon names come from the current UI culture's resources.
            return iconresm.GetString(Key);
        }

        /// <summary>
        /// 通过从app的属性上获取message资源文件中key对应的文本。
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string GetMessage(string Key)
        {
            System.Globalization.CultureInfo lang = (System.Globalization.CultureInfo)AppDomain.CurrentDomain.GetData("Lang");
            return mesResm.GetString(Key, lang);
        }

        /// <summary>
        /// 通过从app的属性上获取message资源文件中key对应的文本。
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string GetMessage(string Key, params string[] paras)
        {
            System.Globalization.CultureInfo lang = (System.Globalization.CultureInfo)AppDomain.CurrentDomain.GetData("Lang");
            return string.Format(mesResm.GetString(Key, lang), paras);
        }

        /// <summary>
        /// 通过从app的属性上获取message资源文件中key对应的文本。
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string GetMessage(string Key, string paras)
        {
            System.Globalization.CultureInfo lang = (System.Globalization.CultureInfo)AppDomain.CurrentDomain.GetData("Lang");
            return string.Format(mesResm.GetString(Key, lang), paras);
        }

        /// <summary>
        /// 设置语言资源字典路径
        /// </summary>
        /// <param name="ObjectLoadRes"></param>
        /// <param name="SetType"></param>
        public void GetResourceDictionaryPath(object ObjectLoadRes, int SetType)
        {
            //获取app当前的资源文件路径。
            string strRes = "";
            System.Globalization.CultureInfo lang = (System.Globalization.CultureInfo)AppDomain.CurrentDomain.GetData("Lang");
            switch (lang.ToString())
            {
                case "en-US":
                    strRes = "pack://application:,,,/Resource/Langs/en-US.xaml";
                    break;
                case "zh-CN":
                    strRes = "pack://application:,,,/Resource/Langs/zh-CN.xaml";
                    break;
                default:
                    break;
            }
            if (SetType == 0)
            {
                Page PageRes = (Page)ObjectLoadRes;
                PageRes.Resources.Source = new Uri(strRes, UriKind.RelativeOrAbsolute);
            }
        }

    }
}
