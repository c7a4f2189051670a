/*
 * Caches one Page per feature key for each device identifier in a static two-level dictionary, so
 * pages can be reused and dropped together when a device goes away.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace ralviTo.Classes.PageManager
{
    /// <summary>
    /// 功能扩充按钮        
    /// 扩充功能   检索功能  开启美闻频道   导出功能    创建列表
    /// </summary>
    public static class ShowContentPageHelper
    {
        //设备的唯一标识--功能--页面
      private static Dictionary<string, Dictionary<string, Page>> DicPage = new Dictionary<string, Dictionary<string, Page>>();

        //判断是否重复添加
       public static void AddDicPage(string DeviceInditity, string KeyName, Page Page)
       {
           // A page is stored only if none exists under that device and key; a second add for the
           // same pair keeps the first page.
           if (!CheckPage(DeviceInditity, KeyName))
           {
               if (!DicPage.ContainsKey(DeviceInditity))
               {
                   DicPage.Add(DeviceInditity, new Dictionary<string, Page>());
               }
               DicPage[DeviceInditity].Add(KeyName, Page);
           }
       }

        public static void RemoveDevice(string DeviceInditity)
        {
            // Removing a device drops all its pages; an unknown identifier is ignored.
            DicPage.Remove(DeviceInditity);
        }

       public static Page GetContentPage(string DeviceInditity, string KeyName)
       {
           // Returns null when the device or the key is not cached.
           if (CheckPage(DeviceInditity, KeyName))
           {
               return DicPage[DeviceInditity][KeyName];
           }
           return null;
       }

      //检测是否含有数据
       public static bool CheckPage(string DeviceInditity, string KeyName)
       {
            if(DicPage.ContainsKey(DeviceInditity))
            {
              if (DicPage[DeviceInditity].ContainsKey(KeyName)) {
                  return true;
              }
            }
            return false;
       }
    }
}
