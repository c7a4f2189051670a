/*
 * Keeps one shared list of serial numbers for the devices currently connected, reached through
 * getInstence so every caller sees the same list. Add skips serials already listed, Remove drops a
 * listed one, and the two checks answer exact or partial matches. All of them treat a null or
 * empty list as holding nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TransferUI.Utilities
{
   public class ConnDevicesManager
    {
       private List<String> _connDevicesSerialnumberList;

       public List<String> ConnDevicesSerialnumberList
        {
            get { return _connDevicesSerialnumberList; }
            set { _connDevicesSerialnumberList = value; }
        }

       /// <summary>
       /// Created lazily on the first getInstence call and then kept for the life of the process.
       /// </summary>
       private static ConnDevicesManager _instence = null;

       public static ConnDevicesManager getInstence()
       {
           if (_instence == null)
           {
               _instence = new ConnDevicesManager();
               return _instence;
           }
           else
           {
               return _instence;
           }
       }

       /// <summary>
       /// When the list is null or empty, it is replaced by a new list holding just this serial, so
       /// the first add also creates the list.
       /// </summary>
       public void AddConnDevicesSerialnumber(String Serialnumber)
       {
           if (ConnDevicesSerialnumberList != null && ConnDevicesSerialnumberList.Count > 0)
           {
               String result = ConnDevicesSerialnumberList.Find((p) => p == Serialnumber);
               if (String.IsNullOrEmpty(result))
               {
                   ConnDevicesSerialnumberList.Add(Serialnumber);
               }
           }
           else
           {
               ConnDevicesSerialnumberList = new List<String>();
               ConnDevicesSerialnumberList.Add(Serialnumber);
           }
       }

       /// <summary>
       /// Only the first matching entry is removed, and a null or empty list is left alone.
       /// </summary>
       public void RemoveConnDevicesSerialnumber(String Serialnumber)
       {
           if (ConnDevicesSerialnumberList !=null && ConnDevicesSerialnumberList.Count > 0)
           {
               String result = ConnDevicesSerialnumberList.Find((p) => p == Serialnumber);
               if (!String.IsNullOrEmpty(result))
               {
                   ConnDevicesSerialnumberList.Remove(Serialnumber);
               }
           }
       }

       public bool IsCheckExistSerialnumber(String Serialnumber)
       {
           bool isFound = false;
           if (ConnDevicesSerialnumberList != null && ConnDevicesSerialnumberList.Count > 0)
           {
               String result = ConnDevicesSerialnumberList.Find((p) => p == Serialnumber);
               if (!String.IsNullOrEmpty(result))
               {
                   isFound = true;
               }
           }
           return isFound;
       }

       /// <summary>
       /// Unlike IsCheckExistSerialnumber, this matches any stored serial that contains the given
       /// text, so "A1" is found when "XA1B" is stored.
       /// </summary>
       public bool ContainsSerialnumber(String Serialnumber)
       {
           bool isFound = false;
           if (ConnDevicesSerialnumberList != null && ConnDevicesSerialnumberList.Count > 0)
           {
               String result = ConnDevicesSerialnumberList.Find((p) => p.Contains(Serialnumber));
               if (!String.IsNullOrEmpty(result))
               {
                   isFound = true;
               }
           }
           return isFound;
       }
    }
}
