/*
 * Turns a backup's file list, grouped by domain key, into a browsable folder tree. The constructor
 * takes the dictionary and at once rewrites every entry's display path and name, so those fields
 * are set before any lookup. GetChildrenByModel then finds a node's children only by comparing
 * display paths. Domain folders sit under the root, application domains sit under an Applications
 * node built on the fly, and deeper entries are searched within the node's own domain list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TransferUI.BackupData
{
    /// <summary>
    /// 备份文件管理类。
    /// </summary>
    class BackupFileManager
    {
        /// <summary>
        /// 根据备份内文件信息生成的数据字典。
        /// </summary>
        public Dictionary<string, List<ManifestDataModel>> AllDataDic = new Dictionary<string,List<ManifestDataModel>>();
        /// <summary>
        /// 构造方法。
        /// </summary>
        /// <param name="MDInfoDic">备份文件字典</param>
        public BackupFileManager(Dictionary<string, List<ManifestDataModel>> MDInfoDic)
        {
            // The dictionary is kept by reference, so the display fields written next land on the
            // caller's model objects.
            AllDataDic = MDInfoDic;
            ResetPathAndName();
        }
        /// <summary>
        /// 重置备份文件路径以及名称。
        /// </summary>
        void ResetPathAndName()
        {
            string path;
            foreach (var item in AllDataDic)
            {
                // A key such as AppDomain-x is placed under /Applications as the folder
                // /Applications/x.
                if (item.Key.StartsWith("AppDomain"))
                {
                    path = "/Applications/" + item.Key.Replace("AppDomain-", "");
                    foreach (var model in item.Value)
                    {
                        // An entry without FilePath stands for the domain folder itself, so it
                        // takes the folder path and the key's trailing name.
                        if (string.IsNullOrEmpty(model.FilePath))
                        {
                            model.DisplayFilePath = path;
                            model.DisplayFileName = item.Key.Replace("AppDomain-", "");
                        }
                        else
                        {
                            model.DisplayFilePath = path + "/" + model.FilePath;
                            model.DisplayFileName = model.FilePath.Substring(model.FilePath.LastIndexOf('/') + 1);
                        }
                    }
                }
                else
                {
                    // Other keys drop every Domain substring, so HomeDomain becomes /Home.
                    path = "/" + item.Key.Replace("Domain", "");
                    foreach (var model in item.Value)
                    {
                        if (string.IsNullOrEmpty(model.FilePath))
                        {
                            model.DisplayFilePath = path;
                            model.DisplayFileName = item.Key.Replace("Domain", "");
                        }
                        else
                        {
                            model.DisplayFilePath = path + "/" + model.FilePath;
                            model.DisplayFileName = model.FilePath.Substring(model.FilePath.LastIndexOf('/') + 1);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取指定对象的子对象。
        /// </summary>
        /// <param name="model">数据模型类</param>
        /// <returns>字对象列表</returns>
        public List<ManifestDataModel> GetChildrenByModel(ManifestDataModel model)
        {
            List<ManifestDataModel> results = new List<ManifestDataModel>();
            // A null model, or one without a display path, yields an empty list.
            if (model != null && !string.IsNullOrEmpty(model.DisplayFilePath))
            {
                //根节点
                if (model.DisplayFilePath == "/")
                {
                    foreach (var item in AllDataDic)
                    {
                        foreach (var itemModel in item.Value)
                        {
                            // Root children are folders whose only slash is the leading one. For
                            // that reason /Applications/x fails this test.
                            if (itemModel.DisplayFilePath.StartsWith(model.DisplayFilePath) && !itemModel.IsFile && itemModel.DisplayFilePath.LastIndexOf('/') == 0)
                            {
                                results.Add(itemModel);
                            }
                        }
                    }
                    // No entry has the path /Applications, so a node is made here. It takes the
                    // first root child's EditTime when there is one and is always added last.
                    ManifestDataModel appModel = new ManifestDataModel() { DisplayFilePath = "/Applications", DisplayFileName = "Applications", FileDomain = "" };
                    if (results.Count() > 0)
                    {
                        appModel.EditTime = results.First().EditTime;
                    }
                    results.Add(appModel);
                }
                else if (model.DisplayFilePath == "/Applications")	//应用节点
                {
                    foreach (var item in AllDataDic)
                    {
                        foreach (var itemModel in item.Value)
                        {
                            // A child must sit exactly one level down, with its last slash at the
                            // parent path's length. /Applications has 13 characters, so
                            // /Applications/x, whose last slash is at 13, qualifies, while
                            // /Applications/x/a does not.
                            if (itemModel.DisplayFilePath.StartsWith(model.DisplayFilePath) && !itemModel.IsFile && itemModel.DisplayFilePath.LastIndexOf('/') == model.DisplayFilePath.Count())
                            {
                                results.Add(itemModel);
                            }
                        }
                    }
                }
                else if (AllDataDic.ContainsKey(model.FileDomain))
                {
                    // Other nodes search only their own domain's list, and an unknown FileDomain
                    // gives an empty list. This first pass adds folders only.
                    foreach (var itemModel in AllDataDic[model.FileDomain])
                    {
                        if (itemModel.DisplayFilePath.StartsWith(model.DisplayFilePath) && !itemModel.IsFile && itemModel.DisplayFilePath.LastIndexOf('/') == model.DisplayFilePath.Count())
                        {
                            results.Add(itemModel);
                        }
                    }
                    // A second pass over the same list adds files with the same one-level test, so
                    // files always follow folders.
                    foreach (var itemModel in AllDataDic[model.FileDomain])
                    {
                        if (itemModel.DisplayFilePath.StartsWith(model.DisplayFilePath) && itemModel.IsFile && itemModel.DisplayFilePath.LastIndexOf('/') == model.DisplayFilePath.Count())
                        {
                            results.Add(itemModel);
                        }
                    }
                }
            }
            return results;
        }
    }
}
