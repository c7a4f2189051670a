/*
 * Lets the user browse a local or iCloud device backup as a folder tree, move back and forward
 * through visited folders, filter the current listing by name and export selected entries to a PC
 * folder. LoadData and Refresh show a modal loading window on the UI thread, and that window's
 * event starts OnRefreshEvent on a worker thread, which either rebuilds the root listing or
 * reloads the current folder. Listings come from a BackupFileManager built from the backup's
 * manifest data. DataItems is the visible list and _backupFiles holds the full listing of the
 * current folder. Export runs on its own thread, first downloading any missing iCloud files into a
 * temp folder, then copying recursively. TotalSize and CurrentSize are shared between Export, the
 * copy routines and the download callbacks, which all report to the SingleTransfer singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using TransferUI.Transfer;

using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using TransferUI.BackupData;
using ToolsHelper.SysLog;
using CalrivioPodLib.Transfer.ResultData;
using CalrivioLib.Parsers.iCloud;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
	public class ExplorerViewModel : BackupViewModelBase
	{
		#region Properties

		/// <summary>
		/// Last search text; an empty value means the full listing should be shown.
		/// </summary>
		private string _searchString = "";
		/// <summary>
		/// Full child listing of the current folder. DataItems may hold only a filtered subset of
		/// it, and this list is what search and RestoreDataContent rebuild from.
		/// </summary>
		private List<BackupFileViewModel> _backupFiles = new List<BackupFileViewModel>();

		private string _currentPath = "";
		public string CurrentPath
		{
			get { return _currentPath; }
			set { _currentPath = value; OnPropertyChanged("CurrentPath"); }
		}

		private ObservableCollection<BackupFileViewModel> _dataItems = new ObservableCollection<BackupFileViewModel>();
		public ObservableCollection<BackupFileViewModel> DataItems
		{
			get { return _dataItems; }
			set { _dataItems = value; OnPropertyChanged("DataItems"); }
		}

		#endregion

		/// <summary>
		/// Tree node last loaded. It supplies the backup folder path, the level, the parent
		/// (manifest cache, encryption state) and, for iCloud, the cloud client and snapshot ids.
		/// </summary>
		TreeViewItemModel currentModel;
		
		/// <summary>
		/// Built by GetBackUpManager on each root load. Folder sizing, download planning and export
		/// recursion call it directly, so they need a root load to have built it.
		/// </summary>
		BackupFileManager backupFileManager;
		/// <summary>
		/// Folder whose children are shown. Navigation pushes it onto a history list, and Refresh
		/// reloads it.
		/// </summary>
		BackupFileViewModel currentExpandedFolder;
		/// <summary>
		/// Both history lists are used as stacks whose last element is the top.
		/// </summary>
		List<BackupFileViewModel> backwardHistory = new List<BackupFileViewModel>();
		List<BackupFileViewModel> forwardHistory = new List<BackupFileViewModel>();

		/// <summary>
		/// When true, the root is "/Applications" and export uses the app labels and category.
		/// </summary>
		bool isApp;

		/// <summary>
		/// Byte counters behind the progress bar. For iCloud exports they cover the whole
		/// selection; for local exports they are reset for each selected item.
		/// </summary>
		long TotalSize;
		long CurrentSize;
		/// <summary>
		/// Pseudo-progress advanced by each iCloud download message, capped at 0.85.
		/// </summary>
		double icloudProgressValue;

		public ExplorerViewModel(bool app)
		{
			isApp = app;
		}

		private LoadingWindow _loadingWindow;
		private ICloudDownLoadWindow _iCloudDownloadWin;
		/// <summary>
		/// Chooses what OnRefreshEvent loads: true rebuilds the root from currentModel, false
		/// reloads currentExpandedFolder.
		/// </summary>
		private bool InitData = false;

		/// <summary>
		/// Re-selecting the same node without refresh shows no window and only restores the cached
		/// listing; a new node or a forced refresh rebuilds from the root.
		/// </summary>
		public override void LoadData(TreeViewItemModel model, bool refresh)
		{
			if (model == null)
			{
				return;
			}

			if (currentModel != null && model == currentModel && !refresh)
			{
				RestoreDataContent();

				return;
			}
			currentModel = model;

			InitData = true;

			OpenLoadWindow();
		}

		/// <summary>
		/// Refills DataItems from _backupFiles only when the counts differ, for example when a
		/// search left 3 of 10 items visible. Equal counts are taken to mean the full listing is
		/// already shown.
		/// </summary>
		private void RestoreDataContent()
		{
			if (_backupFiles.Count > 0 && _backupFiles.Count != DataItems.Count)
			{
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					DataItems.Clear();
					foreach (BackupFileViewModel fileModel in _backupFiles)
					{
						DataItems.Add(fileModel);
					}
				}));
			}
		}

		/// <summary>
		/// Reloads only the current folder, because InitData false makes OnRefreshEvent skip the
		/// root rebuild.
		/// </summary>
		public override void Refresh()
		{
			InitData = false;
			OpenLoadWindow();
		}


		/// <summary>
		/// The new thread marshals straight back to the UI thread and blocks there in ShowDialog,
		/// so the caller returns at once. The window type follows IsICloudView, and either window
		/// later raises the event that runs OnRefreshEvent.
		/// </summary>
		private void OpenLoadWindow()
		{
			Thread showWindowThread = new Thread(() =>
			{
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					if (IsICloudView)
					{
						_iCloudDownloadWin = new ICloudDownLoadWindow(LanguageResManager.GetResourceValue("Common_id_5"));
                        MainWindowViewModel mainViewModel = MainViewManager.getInstence().MainWindowVM;

                        if (mainViewModel != null && mainViewModel.CurrDeviceVM != null && mainViewModel.CurrDeviceVM.iPod != null)
                        {
                            // Tag carries the connected device's serial number, set only when a
                            // device view model exists.
                            _iCloudDownloadWin.Tag = mainViewModel.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }

						_iCloudDownloadWin.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
						_iCloudDownloadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
						_iCloudDownloadWin.DownloadingEvent += OnRefreshEvent;
						_iCloudDownloadWin.ShowDialog();
					}
					else
					{
						_loadingWindow = new LoadingWindow(TipsType.Refresh);
                        MainWindowViewModel mainViewModel = MainViewManager.getInstence().MainWindowVM;

                        if (mainViewModel != null && mainViewModel.CurrDeviceVM != null && mainViewModel.CurrDeviceVM.iPod != null)
                        {
                            _loadingWindow.Tag = mainViewModel.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
						_loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
						_loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
						_loadingWindow.LoadDataEvent += OnRefreshEvent;
						_loadingWindow.ShowDialog();
					}
				}));
			});

			showWindowThread.Start();
		}

		/// <summary>
		/// Loading runs on a worker thread so the modal window stays responsive. Afterwards, each
		/// window still open is unsubscribed and closed on the UI thread and its field cleared, so
		/// a later OpenLoadWindow starts from nulls.
		/// </summary>
		private void OnRefreshEvent()
		{
			Thread loadDataThrd = new Thread(() =>
			{
				if (InitData)
				{
					if (currentModel != null)
					{
						InitRootFolder();
					}
				}
				else
				{
					GetChildrenOfDomain(currentExpandedFolder);
				}

				if (_loadingWindow != null)
				{
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						_loadingWindow.LoadDataEvent -= (OnRefreshEvent);
						_loadingWindow.Close();
						_loadingWindow = null;
					}));
				}

				if (_iCloudDownloadWin != null)
				{
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						_iCloudDownloadWin.DownloadingEvent -= OnRefreshEvent;
						_iCloudDownloadWin.Close();
						_iCloudDownloadWin = null;
					}));
				}

			});

			loadDataThrd.Start();
		}

		/// <summary>
		/// A root load resets both history stacks and their buttons, because earlier entries belong
		/// to the previous tree.
		/// </summary>
		private void InitRootFolder()
		{
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				//clear data to reload
				DataItems.Clear();
				_backupFiles.Clear();

				forwardHistory.Clear();
				ForwardButtonEnable = false;
				backwardHistory.Clear();
				BackwardButtonEnable = false;
			}));

			GetTopFolders();
		}

		/// <summary>
		/// Only folders open. Like a browser, a new navigation drops the forward history and pushes
		/// the current folder onto the backward stack before loading.
		/// </summary>
		public void OpenFolder(BackupFileViewModel folder)
		{
			if(folder != null && folder.IsFolder)
			{
				forwardHistory.Clear();
				ForwardButtonEnable = false;

				backwardHistory.Add(currentExpandedFolder);
				BackwardButtonEnable = true;

				GetChildrenOfDomain(folder);
			}
		}

		/// <summary>
		/// Builds a synthetic folder with an empty domain whose path is "/" or "/Applications", and
		/// asks the manager for its children to get the top-level entries.
		/// </summary>
		private void GetTopFolders()
		{
			string path = "/";
			if (isApp)
			{
				path = "/Applications";
			}

			BackupFileViewModel topfolder = new BackupFileViewModel(path) 
			{ 
				IsTopFolder = true,     //in order not to show copy explorer button
				LocalBackupFolderPath = currentModel.BackupFolderPath
			};

			ManifestDataModel manifestModel = new ManifestDataModel()
			{
				DisplayFilePath = path,
				DisplayFileName = "topfile",
				FileDomain = ""
			};
			topfolder.ManifestModel = manifestModel;

			//initialize backupFileManager to enum further data
			GetBackUpManager();
			GetChildrenOfDomain(topfolder);
		}

		/// <summary>
		/// Can be called from the worker thread or the UI thread, because every collection change
		/// goes through Dispatcher.Invoke. A null folder changes nothing; otherwise the path and
		/// current folder are updated and both lists cleared before the children are added one at a
		/// time.
		/// </summary>
		private void GetChildrenOfDomain(BackupFileViewModel folder)
		{	
			if (folder != null)
			{
				currentExpandedFolder = folder;
				CurrentPath = folder.FilePath;
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					DataItems.Clear();
					_backupFiles.Clear();
				}));

				if(backupFileManager != null)
				{
					var domainFiles = backupFileManager.GetChildrenByModel(folder.ManifestModel);
					foreach (var item in domainFiles)
					{
						Application.Current.Dispatcher.Invoke(new Action(() =>
						{
							DataItems.Add(new BackupFileViewModel(item.DisplayFilePath)
							{
								Parent = folder,
								LocalBackupFolderPath = folder.LocalBackupFolderPath,
								Title = item.DisplayFileName,
								FilePath = item.DisplayFilePath,
								IsFolder = (item.IsFile||item.FileSize !=0) ? false : true,
								DomainKey = item.FileDomain,
								ManifestModel = item
							});
						}));
					}

					// Snapshot of the complete listing, taken after every add so search works
					// against the full set.
					if(DataItems.Count > 0)
					{
						_backupFiles.AddRange(DataItems);
					}
				}
				
			}
		}

		/// <summary>
		/// Level 3 nodes share one manifest cached on their parent: the first load reads the
		/// database and stores it there, and later siblings reuse it. Other levels read the
		/// database every time. A null or empty manifest leaves any earlier manager in place.
		/// </summary>
		private void GetBackUpManager()
		{
			if (currentModel == null)
				return;

			Dictionary<string, List<ManifestDataModel>> manifestData =null;

			if(currentModel.Level == 3 && currentModel.Parent != null && currentModel.Parent.ManifestData != null && currentModel.Parent.ManifestData.Count > 0)
			{
				manifestData = currentModel.Parent.ManifestData;
			}
			else
			{
				ManifestDataManage manigestManage = new ManifestDataManage(currentModel, true);
				manifestData = manigestManage.ReadManifestDataBase();
				if (currentModel.Level == 3 && currentModel.Parent != null)
				{
					currentModel.Parent.ManifestData = manifestData;
				}
			}

			if (manifestData != null && manifestData.Count > 0)
			{
				backupFileManager = new BackupFileManager(manifestData);
			}
		}


		#region BackAndForwardButton

		private bool _backwardButtonEnable = false;
		public bool BackwardButtonEnable
		{
			get { return _backwardButtonEnable; }
			set { _backwardButtonEnable = value; OnPropertyChanged("BackwardButtonEnable"); }
		}

		private bool _forwardButtonEnable = false;
		public bool ForwardButtonEnable
		{
			get { return _forwardButtonEnable; }
			set { _forwardButtonEnable = value; OnPropertyChanged("ForwardButtonEnable"); }
		}

		private ICommand _backwardCommand = null;
		public ICommand BackwardCommand
		{
			// The getter builds a fresh command wrapping Backward on every read.
			get
			{
				return new RelayCommand(param =>
				{
					Backward();
				});
			}
			set
			{
				_backwardCommand = value;
			}
		}

		private ICommand _forwardCommand = null;
		public ICommand ForwardCommand
		{
			// The getter builds a fresh command wrapping Forward on every read.
			get
			{
				return new RelayCommand(param =>
				{
					Forward();
				});
			}
			set
			{
				_forwardCommand = value;
			}
		}

		/// <summary>
		/// Pushes the current folder onto the forward stack, loads the top backward entry and then
		/// pops it. When the stack empties, the button is disabled and focus is handed back to the
		/// main window.
		/// </summary>
		public void Backward()
		{
			if (backwardHistory.Count > 0)
			{
				forwardHistory.Add(currentExpandedFolder);
				ForwardButtonEnable = true;

				var item = backwardHistory.Last<BackupFileViewModel>();
				GetChildrenOfDomain(item);
				backwardHistory.RemoveAt(backwardHistory.Count - 1);
				if (backwardHistory.Count == 0)
				{
					BackwardButtonEnable = false;
                    MainViewManager mainViewManager = MainViewManager.getInstence();
                    MainWindowViewModel mainWindowVM = mainViewManager.MainWindowVM;
                    if (mainWindowVM != null)
                    {
                    	 mainWindowVM.IsFocus = true;
                    }                    
				}
			}
		}

		/// <summary>
		/// Mirror of Backward: the current folder goes onto the backward stack and the top forward
		/// entry is loaded and popped.
		/// </summary>
		private void Forward()
		{
			if (forwardHistory.Count > 0)
			{
				backwardHistory.Add(currentExpandedFolder);
				BackwardButtonEnable = true;

				var item = forwardHistory.Last<BackupFileViewModel>();
				GetChildrenOfDomain(item);
				forwardHistory.RemoveAt(forwardHistory.Count - 1);
				if (forwardHistory.Count == 0)
				{
					ForwardButtonEnable = false;
				}
			}
		}

		#endregion
		#region Operation
		/// <summary>
		/// Attaches or detaches all five cloud-client handlers together and resets the
		/// pseudo-progress either way. It reads currentModel without a null check, so it is only
		/// called during an export.
		/// </summary>
		private void RegisterEvent(bool register)
		{
			icloudProgressValue = 0.0;
			if (currentModel.CloudClient != null)
			{
				if (register)
				{
					currentModel.CloudClient.DownloadStartEvent += iCloudDownloadStart;
					currentModel.CloudClient.DownloadProgressEvent += iCloudDownloadProgress;
					currentModel.CloudClient.DownloadCompleteEvent += iCloudDownloadCompleted;
					currentModel.CloudClient.DownloadErrorEvent += iCloudDownloadError;
					currentModel.CloudClient.DownloadMessageEvent += iCloudDownloadMessage;
				}
				else
				{
					currentModel.CloudClient.DownloadStartEvent -= iCloudDownloadStart;
					currentModel.CloudClient.DownloadProgressEvent -= iCloudDownloadProgress;
					currentModel.CloudClient.DownloadCompleteEvent -= iCloudDownloadCompleted;
					currentModel.CloudClient.DownloadErrorEvent -= iCloudDownloadError;
					currentModel.CloudClient.DownloadMessageEvent -= iCloudDownloadMessage;
				}
			}
		} 
		#endregion
		#region Download backup progress
		/// <summary>
		/// Download progress fills 0 to 0.9 of the bar, leaving the rest for the copy step. The
		/// ratio uses the field TotalSize computed by Export, and the parameter only gates the
		/// update. Example: TotalSize 1000 and completedSize 500 give 0.9 × 0.5 = 0.45.
		/// </summary>
		private void iCloudDownloadProgress(long completedSize, long totalSize)
		{
			if (totalSize > 0 && completedSize > 0)
			{
				if (completedSize > TotalSize)
				{
					completedSize = TotalSize;
				}
				CurrentSize = completedSize;

				if (TotalSize > 0)
				{
					double progress = 0.9 * (CurrentSize / (double)TotalSize);
					if (progress > 0)
					{
						SingleTransfer.GetInstance().OnProgressValue(progress);
					}
				}
			}
		}

		/// <summary>
		/// A download error resets the pseudo-progress and detaches the handlers, so a later
		/// download starts clean.
		/// </summary>
		private void iCloudDownloadError(string message)
		{
			icloudProgressValue = 0.0;
			RegisterEvent(false);
		}

		/// <summary>
		/// The message is treated as a resource key, and the raw text is shown if no translation
		/// exists. Each message adds 0.04, so after 21 messages the value is 0.84 and the 22nd is
		/// capped at 0.85.
		/// </summary>
		private void iCloudDownloadMessage(string message)
		{
			string msg = LanguageResManager.GetResourceValue(message);

			if (string.IsNullOrEmpty(msg))
			{
				msg = message;
			}

			SingleTransfer.GetInstance().OnprogressMessage(msg);

			icloudProgressValue += 0.04;
			if (icloudProgressValue > 0.85)
			{
				icloudProgressValue = 0.85;
			}
			SingleTransfer.GetInstance().OnProgressValue(icloudProgressValue);
		}

		/// <summary>
		/// Completion detaches the handlers, the same as an error.
		/// </summary>
		private void iCloudDownloadCompleted(long completedSize)
		{
			icloudProgressValue = 0.0;
			RegisterEvent(false);
		}

		private void iCloudDownloadStart(long totalSize)
		{
		}
		#endregion

		/// <summary>
		/// Recursively mirrors a directory, copying files before subfolders and reporting each
		/// name. A missing source does nothing, and missing destination folders are created.
		/// </summary>
		private void CopyDir2(string sourceDir, string destFolderDir)
		{
			if (Directory.Exists(sourceDir))
			{
				if (!Directory.Exists(destFolderDir))
				{
					Directory.CreateDirectory(destFolderDir);
				}
				DirectoryInfo dirInfo = new DirectoryInfo(sourceDir);

				FileInfo[] files = dirInfo.GetFiles();
				if (files != null && files.Length > 0)
				{
					foreach (FileInfo fileItem in files)
					{
						string destFileName = System.IO.Path.Combine(destFolderDir, fileItem.Name);

						CopyFileFromiCloud(fileItem.FullName, destFileName);

						SingleTransfer.GetInstance().OnprogressMessage(fileItem.Name);
					}
				}

				DirectoryInfo[] dirs = dirInfo.GetDirectories();
				string destDir;
				if (dirs != null && dirs.Length > 0)
				{
					foreach (DirectoryInfo childDir in dirs)
					{
						destDir = System.IO.Path.Combine(destFolderDir, childDir.Name);
						CopyDir2(childDir.FullName, destDir);

						SingleTransfer.GetInstance().OnprogressMessage(childDir.Name);
					}
				}
			}
		}
		/// <summary>
		/// Copies in 128 KB chunks, with File.Create overwriting any existing target. Unlike the
		/// plain-backup copy, it does not update progress. Errors are logged and rethrown so the
		/// caller can record the item as failed.
		/// </summary>
		private void CopyFileFromiCloud(string sourcePath, string destPath)
		{
			const int bufferSize = 1024 * 128; // 128KB
			try
			{
				using (var sourceStream = File.OpenRead(sourcePath))
				{
					using (var destinationStream = File.Create(destPath))
					{
						var buffer = new byte[bufferSize];
						while (true)
						{
							var bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
							if (bytesRead <= 0)
							{
								break;
							}
							destinationStream.Write(buffer, 0, bytesRead);
						}
					}
				}
			}
			catch(Exception ex)
			{
				LogMessager.WriteInfo(string.Format("export backupfile error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
				throw;
			}
		}
		#region Export
		/// <summary>
		/// Validates the selection, registration and decryption on the calling thread, then does
		/// the copying on a worker thread while the transfer window is shown.
		/// </summary>
		public override void Export()
		{
			List<BackupFileViewModel> selectedItems = GetSelectedItems();

			if (selectedItems != null && selectedItems.Count > 0)
            {
                bool registered = true;
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTools = ProgramValidTools.getInstance();
                    registered = validTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                if (registered)
				{
					// Encrypted backups ask for the password once; a successful result is stored
					// on the parent node so later exports skip the prompt. A cancelled prompt ends
					// the export below.
					if (currentModel.Parent.IsEncrypted && !currentModel.Parent.HasDecripted)
					{
						Application.Current.Dispatcher.Invoke(new Action(() =>
						{
							DecriptionWindow decriptionWindow = new DecriptionWindow(currentModel.Parent.Decription);
							decriptionWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
							decriptionWindow.ShowDialog();
							if (decriptionWindow.Result)
							{
								currentModel.Parent.HasDecripted = true;
							}
						}));
					}

					if (currentModel.Parent.IsEncrypted && !currentModel.Parent.HasDecripted)
					{
						return;
					}

					//initialize transfer window
					SingleTransfer singleT = SingleTransfer.GetInstance();
					singleT.TransferType = OperatingType.toPC;
					// Stops here if the transfer window could not be prepared.
					if (!singleT.PrepareTransferWindow(IsDragExport)) return; 
					
					Thread exportThrd = new Thread(() =>
					{
						// Unregistered copies export only the first FreeItems entries in listing
						// order. For example, 10 selected with FreeItems 3 leaves the first 3.
						if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
						{
							ProgramValidTools validTools = ProgramValidTools.getInstance();
							if (selectedItems.Count > validTools.FreeItems)
							{
								selectedItems = selectedItems.GetRange(0, validTools.FreeItems);
							}
						}

						singleT.PrepareData(selectedItems.Count);
						singleT.PrepareDataComplted();
						string destFolderPath = "";
						// A drag export uses the drop path; otherwise the user is asked for a
						// folder under a system or app label.
						if (IsDragExport)
						{
							if (!string.IsNullOrEmpty(DragExportPath))
							{
								destFolderPath = DragExportPath;
							}
						}
						else
						{
							if (!isApp)
							{
								singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_9"), MenuItemCategory.System);

								destFolderPath = singleT.GetExportPath(LanguageResManager.GetResourceValue("MenuItem_id_31"));
							}
							else
							{
								singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_1"), MenuItemCategory.Apps);

								destFolderPath = singleT.GetExportPath(LanguageResManager.GetResourceValue("MenuItem_id_32"));
							}
						}

						List<ManifestDataModel> filteredModels = selectedItems.Where(i => i.ManifestModel != null).Select(i => i.ManifestModel).ToList();
						// The drive of the destination is used for the free-space check on local
						// exports.
						DriveInfo subDrive = new DriveInfo(Path.GetPathRoot(destFolderPath));

						// iCloud files are staged in temp/UUID/SnapshotID, and anything already
						// there is not downloaded again.
						if (currentModel.IsiCloud)
						{
							LogMessager.WriteInfo("Ready to export icloud backup explorer file.");
							ManifestDataManage manifestManage = new ManifestDataManage(currentModel, true);
							string tempParentDir = manifestManage.GetTempOfiCloud();
							string tempDir = Path.Combine(tempParentDir, currentModel.UUID);
							tempDir = Path.Combine(tempDir, currentModel.SnapshotID.ToString());
							Dictionary<string, object> needDownloadFiles = new Dictionary<string, object>();
							TotalSize = 0; CurrentSize = 0;
							foreach (BackupFileViewModel item in selectedItems)
							{
								TotalSize += CalculateTatalSize(item.ManifestModel);
								PrepareDownloadInfo(tempDir, item.ManifestModel, needDownloadFiles);
							}

							if(needDownloadFiles.Count > 0)
							{
								LogMessager.WriteInfo("Ready to download icloud file.");
								RegisterEvent(true);
								try
								{
									// If the download fails, the error is logged and the handlers
									// detached. Export then goes on, and ExportModel skips any
									// file missing from the temp folder.
									currentModel.CloudClient.DownloadBackup(currentModel.CloudBackup, needDownloadFiles, tempParentDir);
								}
								catch (Exception exx)
								{
									LogMessager.WriteInfo(string.Format("dowload explorer from icloud error!---StackTrace:{0}---Message:{1}", exx.StackTrace, exx.Message));
									RegisterEvent(false);
								}

								LogMessager.WriteInfo("Complete to download icloud file.");
							}

							// The copy step starts where the download left off, and the remaining
							// bar is shared by size. Example: TotalSize 1000 and CurrentSize 1000
							// give 0.9 with an offset of 0.1, so a 250-byte item adds 0.025.
							double currentProgress = TotalSize > 0 ? (0.9 * CurrentSize / (double)TotalSize) : 0.0;
							if (currentProgress >= 1)
							{
								currentProgress = 0.9;
							}
							double offset = 1.0 - currentProgress;
							foreach (BackupFileViewModel itemModel in selectedItems)
							{
								singleT.OnprogressMessage(itemModel.Title);
								// After a cancel, remaining items are recorded as skipped and
								// OneItemCompleted is not called for them.
								if (singleT.IsBreak)
								{
									ResultDataManager skipfile = ResultDataManager.getInstence();
									skipfile.AddSkipToCollection(itemModel.Title);
									continue;
								}

								try
								{
									ExportModel(itemModel.ManifestModel, destFolderPath, tempDir);
									double singleSize = CalculateTatalSize(itemModel.ManifestModel);
									if (TotalSize > 0)
									{
										currentProgress += offset * (singleSize / TotalSize);
										singleT.OnProgressValue(currentProgress);
									}
								}
								catch (Exception ex)
								{
									LogMessager.WriteInfo(string.Format("dowload explorer export file error 2!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
									ResultDataManager.getInstence().AddFailedToCollection(itemModel.Title);
								}

								singleT.OneItemCompleted(itemModel.Title);
							}
						}
						else
						{
							foreach (BackupFileViewModel itemModel in selectedItems)
							{
								singleT.OnprogressMessage(itemModel.Title);
								if (singleT.IsBreak)
								{
									ResultDataManager skipfile = ResultDataManager.getInstence();
									skipfile.AddSkipToCollection(itemModel.Title);
									continue;
								}

								try
								{
									// Counters are reset per item because the plain-backup
									// progress formula adds this item's byte fraction to the count
									// of completed items.
									TotalSize = 0;
									CurrentSize = 0;
									TotalSize = CalculateTatalSize(itemModel.ManifestModel);
									// The whole item, including the full size of a folder's
									// subtree, must fit in the drive's free space, or the item is
									// recorded as failed.
									if (subDrive.AvailableFreeSpace > TotalSize)
									{
										ExportModel(itemModel.ManifestModel, destFolderPath, "");
									}
									else
									{
										LogMessager.WriteInfo("export backupfile failed, space is not enough.");

										ResultDataManager faileditem = ResultDataManager.getInstence();
										faileditem.AddFailedToCollection(itemModel.Title);
									}
								}
								catch (Exception ex)
								{
									LogMessager.WriteInfo(string.Format("dowload explorer export file error 1!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
									ResultDataManager.getInstence().AddFailedToCollection(itemModel.Title);
								}

								singleT.OneItemCompleted(itemModel.Title);
							}
						}
					
						if (IsDragExport)
						{
							// Refreshes the desktop when the drop target is the desktop, so new
							// files appear.
							string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
							if (DragExportPath == desktopDir)
							{
								ToolsHelperView.RefreshDeskTop();
							}
						}

						singleT.TransferCompleted(IsDragExport);
						// Clears the drag state so the next export asks for a folder.
						IsDragExport = false;
						DragExportPath = string.Empty;
					});

					exportThrd.Start();

					// Runs after the worker thread has started, so the export proceeds while the
					// transfer window is shown.
					singleT.ShowTransferWindow();
				}
			}
			else
			{
				ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
			}

		}

		/// <summary>
		/// Recursively collects files not yet in the temp folder (checked by Filekey), grouped as
		/// domain to List&lt;string&gt; of FilePath. Two missing files in the same domain give one
		/// key with a two-entry list.
		/// </summary>
		private void PrepareDownloadInfo(string tempDir, ManifestDataModel model, Dictionary<string,object> dic)
		{
			if (model != null && dic != null)
			{
				if (model.IsFile)
				{
					string tempFile = Path.Combine(tempDir, model.Filekey);
					if (!File.Exists(tempFile))
					{
						if (!dic.ContainsKey(model.FileDomain))
						{
							List<string> listfiles = new List<string>();
							listfiles.Add(model.FilePath);
							dic.Add(model.FileDomain, listfiles);
						}
						else
						{
							List<string> existFiles =dic[model.FileDomain] as List<string>;
							existFiles.Add(model.FilePath);
						}
					}
				}
				else
				{
					List<ManifestDataModel> childrens = backupFileManager.GetChildrenByModel(model);
					foreach(ManifestDataModel child in childrens)
					{
						PrepareDownloadInfo(tempDir, child, dic);
					}
				}
			}
		}
		/// <summary>
		/// Recursive export that checks IsBreak at every entry, so a cancel stops partway through a
		/// tree. A destination folder that cannot be created ends this branch with only a log
		/// entry.
		/// </summary>
		private void ExportModel(ManifestDataModel model, string destFolder, string tempDir)
		{
			SingleTransfer singleT = SingleTransfer.GetInstance();
			if (singleT.IsBreak)
			{
				return;
			}

			if (model != null)
			{
				if (!Directory.Exists(destFolder))
				{
					try
					{
						Directory.CreateDirectory(destFolder);
					}
					catch(Exception ex)
					{
						LogMessager.WriteInfo(string.Format("creat backup folder error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));

						return;
					}
				}

				string destPath = System.IO.Path.Combine(destFolder, model.DisplayFileName);
				// Names that would resolve outside the destination folder are skipped.
				if (!IsPathInFolder(destFolder, destPath))
				{
					LogMessager.WriteInfo(string.Format("export backupfile skipped, name leaves export folder: {0}", model.DisplayFileName));

					return;
				}
				
				//read file from backup folder, or read file from temp folder download from iCloud
				string sourcePath = model.FileBackUpPath;
				// iCloud files are read from the staging folder under their Filekey, not from the
				// backup path.
				if (currentModel.IsiCloud)
				{
					sourcePath = Path.Combine(tempDir, model.Filekey);
				}

				if (model.IsFile)
				{
					singleT.OnprogressMessage(model.DisplayFileName);

					// A file missing at its source is skipped silently. The copy routine is chosen
					// by iCloud first, then encryption, then a plain copy.
					if (File.Exists(sourcePath))
					{
						if (currentModel.IsiCloud)
						{
							CopyFileFromiCloud(sourcePath, destPath);
						}
						else if (currentModel.Parent.IsEncrypted)
						{
							CopyFileFromEncriptedBackup(model, destPath);
						}
						else
						{
							CopyFileFromCommonBackup(sourcePath, destPath);
						}
					}
				}
				else
				{
					singleT.OnprogressMessage(model.DisplayFileName);

					if (!Directory.Exists(destPath))
					{
						try
						{
							Directory.CreateDirectory(destPath);
						}
						catch (Exception ex)
						{
							LogMessager.WriteInfo(string.Format("creat backup folder error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));

							return;
						}
					}
					var childrens = backupFileManager.GetChildrenByModel(model);
					if (childrens != null && childrens.Count > 0)
					{
						foreach (var item in childrens)
						{
							ExportModel(item, destPath, tempDir);
						}
					}
				}
			}
		}

		/// <summary>
		/// Both paths are normalized, and a trailing separator is added so "C:\Out" does not match
		/// "C:\Output\a". The full path must be strictly longer, so the folder itself is rejected.
		/// The comparison ignores case.
		/// </summary>
		private static bool IsPathInFolder(string folder, string path)
		{
			string baseFull = Path.GetFullPath(folder);
			if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseFull += Path.DirectorySeparatorChar;
			}
			string full = Path.GetFullPath(path);
			return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Progress is (CurrentSize / TotalSize + CurrentItems) / TotalItems. Example: 4 items, 1
		/// done and half of the current item copied gives (0.5 + 1) / 4 = 0.375.
		/// </summary>
		private void CopyFileFromCommonBackup(string sourcePath, string destPath)
		{
			const int bufferSize = 1024 * 128; // 128KB
			try
			{
				using (var sourceStream = File.OpenRead(sourcePath))
				{
					using (var destinationStream = File.Create(destPath))
					{
						var buffer = new byte[bufferSize];
						while (true)
						{
							var bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
							if (bytesRead <= 0)
							{
								break;
							}
							destinationStream.Write(buffer, 0, bytesRead);

							this.CurrentSize += bytesRead;

							//valid only in dragging export
							if (TotalSize > 0)
							{
								if (SingleTransfer.GetInstance().TotalItems >= 0)
								{
									double progress = (CurrentSize / (double)TotalSize + SingleTransfer.GetInstance().CurrentItems) * (1.0 / SingleTransfer.GetInstance().TotalItems);
									if (progress > 0)
									{
										SingleTransfer.GetInstance().OnProgressValue(progress);
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				LogMessager.WriteInfo(string.Format("export backupfile error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
				throw;
			}
		}
		/// <summary>
		/// Decrypts through the parent's decryption object using the entry's MBRecord. CurrentSize
		/// advances by the manifest FileSize whether or not a decryption object exists.
		/// </summary>
		private void CopyFileFromEncriptedBackup(ManifestDataModel sourceManifestModel, string destPath)
		{
			if (currentModel.Parent.Decription != null)
			{
				currentModel.Parent.Decription.DecryptSingleFile(sourceManifestModel.MBRecord, sourceManifestModel.FileBackUpPath, destPath);
			}

			this.CurrentSize += sourceManifestModel.FileSize;
			if (TotalSize > 0 && SingleTransfer.GetInstance().TotalItems >= 0)
			{
				double progress = (CurrentSize / (double)TotalSize + SingleTransfer.GetInstance().CurrentItems) * (1.0 / SingleTransfer.GetInstance().TotalItems);
				if (progress > 0)
				{
					SingleTransfer.GetInstance().OnProgressValue(progress);
				}
			}
		}
		/// <summary>
		/// Returns a file's own size, a folder's recursive total, or 0 for null.
		/// </summary>
		private long CalculateTatalSize(ManifestDataModel model)
		{
			long totalSize = 0;
			if (model != null)
			{
				if (model.IsFile)
				{
					totalSize += model.FileSize;
				}
				else
				{
					totalSize += GetFolderSize(model);
				}
			}

			return totalSize;
		}

		/// <summary>
		/// Sums the sizes of every file below the folder, recursing into subfolders; an empty
		/// folder gives 0.
		/// </summary>
		private long GetFolderSize(ManifestDataModel foldermodel)
		{
			long size = 0;
			var children = backupFileManager.GetChildrenByModel(foldermodel);
			if (children != null && children.Count() > 0)
			{
				foreach (var childModel in children)
				{
					if (childModel.IsFile)
					{
						size += childModel.FileSize;
					}
					else
					{
						size += GetFolderSize(childModel);
					}
				}
			}
			return size;
		}

		#endregion

		/// <summary>
		/// Returns null rather than an empty list when nothing is selected, which Export checks
		/// for.
		/// </summary>
		public List<BackupFileViewModel> GetSelectedItems()
		{
			if(this.DataItems != null && this.DataItems.Count > 0)
			{
				
				var selectedItems = this.DataItems.Where(n => n.IsSelected == true);

				if (selectedItems != null && selectedItems.Count() > 0)
				{
					return selectedItems.ToList<BackupFileViewModel>();
				}
			}
			return null;
		}

		#region Search
		/// <summary>
		/// Opens the modal only when IsCheckSearch finds work to do; the window's event then runs
		/// OnSerarchContact.
		/// </summary>
		public override void SearchData(string searchString)
		{
			_searchString = searchString;
			if (IsCheckSearch())
			{
				_loadingWindow = new LoadingWindow(TipsType.Delete);
				string message = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadingWindow.SetLoadingTips(message);

				_loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
				_loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				_loadingWindow.LoadDataEvent += OnSerarchContact;
				_loadingWindow.ShowDialog();
			}
		}

		/// <summary>
		/// An empty search string needs work only if the listing is currently filtered. A non-empty
		/// one needs work only if there is a listing to search.
		/// </summary>
		private bool IsCheckSearch()
		{
			bool isCheck = false;
			if (string.IsNullOrEmpty(_searchString))
			{
				if (DataItems != null && DataItems.Count != _backupFiles.Count)
				{
					isCheck = true;
				}
				else
				{
					isCheck = false;
				}
			}
			else
			{
				if (_backupFiles == null || _backupFiles.Count == 0)
				{
					isCheck = false;
				}
				else
				{
					isCheck = true;
				}
			}
			return isCheck;
		}

		/// <summary>
		/// Clears synchronously and then queues the refill with BeginInvoke. Matching is a
		/// case-insensitive substring test on Title, so "doc" matches "MyDocs.txt".
		/// </summary>
		private void OnSerarchContact()
		{
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				DataItems.Clear();
			}));
			if (string.IsNullOrEmpty(_searchString))
			{
				if (_backupFiles != null && _backupFiles.Count > 0)
				{
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						foreach (BackupFileViewModel fileItemModel in _backupFiles)
						{
							DataItems.Add(fileItemModel);
						}
					}));
				}
			} 
			else
			{
				List<BackupFileViewModel> searchVoiceMail = _backupFiles.FindAll(p => p.Title.ToLower().Contains(_searchString.ToLower()) == true);
				if (searchVoiceMail != null && searchVoiceMail.Count > 0)
				{
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						foreach (BackupFileViewModel fileItemModel in searchVoiceMail)
						{
							DataItems.Add(fileItemModel);
						}
					}));
				}
			}
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				if (_loadingWindow != null)
				{
					_loadingWindow.Close();
				}
			}));
		}
		#endregion

		/// <summary>
		/// The argument is ignored. Only visible items are scanned, so selections hidden by a
		/// search do not count.
		/// </summary>
		public override bool HasSelectedItems(object para)
		{
			foreach (BackupFileViewModel model in DataItems)
			{
				if (model.IsSelected)
				{
					return true;
				}
			}
			return false;
		}
		
	}
}
