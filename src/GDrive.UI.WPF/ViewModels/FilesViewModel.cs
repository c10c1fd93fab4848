/*
 * Drives a file browser over the storage server: it lists one folder or the trash, keeps
 * Back/Forward history in two stacks, and gives each listed item commands to open or download,
 * rename, create, delete and untrash it. Every navigation, refresh and search change goes through
 * GetFiles, which fetches all pages on a background task and replaces Files only if no later load
 * has started since. CurrentFolderId and UploadViewModel are static, so every instance shares
 * them. AddFile sends uploads to whatever folder is current when it is called.
 */
using GDrive.Explorer.Command;
using GDrive.Explorer.Queues;
using GDrive.Framework;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace GDrive.Explorer.ViewModels
{
    public class FilesViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Folders that Back returns to. Open and GoForward push the current folder here and GoBack
        /// pops from it. GoHome and GoTrash clear it.
        /// </summary>
        private Stack<string> previousFolderIds = new Stack<string>();
        /// <summary>
        /// Filled only by GoBack, and cleared whenever Open enters a new folder, so Forward only
        /// replays steps that were undone.
        /// </summary>
        private Stack<string> nextFolderIds = new Stack<string>();
        private static UploadFilesViewModel UploadViewModel;
        /// <summary>
        /// Last non-trash folder loaded. Viewing the trash leaves it unchanged, so Ok and AddFile
        /// still target that folder while the trash is shown.
        /// </summary>
        private static string CurrentFolderId;
        private ObservableCollection<FileViewModel> files;
        private string nextpageToken;
        /// <summary>
        /// Raised by one on every GetFiles call. Each background load keeps its own number, and
        /// only a load whose number still matches may publish its result.
        /// </summary>
        private volatile int loadCount;
        ICommand backCommand;
        ICommand forwardCommand;
        ICommand refreshCommand;
        ICommand trashFolderCommand;
        ICommand searchFolderCommand;
        ICommand homeCommand;
        ICommand uploadCommand;
        ICommand newFolderCommand;
        bool isUploading, isBusy;
        bool isTrashView;
        bool isSearching;
        string searchText;
        public int uploadPercentage;
        /// <summary>
        /// In the designer nothing runs, so the design surface never calls the server. At runtime
        /// the root load starts first and runs in the background while the commands are built.
        /// </summary>
        public FilesViewModel()
        {
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                GetFiles("root");
                BackCommand = new GenericCommandBase<FilesViewModel>(o => true, (o) => GoBack());
                ForwardCommand = new GenericCommandBase<FilesViewModel>(o => true, (o) => GoForward());
                HomeCommand = new GenericCommandBase<FilesViewModel>(o => true, (o) => GoHome());
                RefreshCommand = new GenericCommandBase<FilesViewModel>(o => true, (o) => GetFiles(IsTrashView ? "trash" : CurrentFolderId));
                TrashFolderCommand = new GenericCommandBase<FilesViewModel>(o => true, (o) => GoTrash());
                // Inserts an unsaved item with no Id at the top of the list. Ok treats a folder
                // without an Id as a creation, and Cancel removes any item without an Id.
                NewFolderCommand = new GenericCommandBase<FilesViewModel>(o => true, (o) => Files.Insert(0, new FileViewModel(new OkFileCommand(CanOk, Ok), new CancelFileCommand(CanCancel, Cancel))));
                SearchFolderCommand = new GenericCommandBase<FilesViewModel>(o => true, (o) => IsSearching = !IsSearching);
                UploadCommand = new UploadFilesCommand(CanUpload, Upload);

                // Only the first instance creates the shared upload view model and hands it
                // itself. Later instances reuse it.
                if (UploadViewModel == null)
                    UploadViewModel = new UploadFilesViewModel(this);
            }
        }

        public ObservableCollection<FileViewModel> Files
        {
            get { return files; }
            set
            {
                files = value;
                this.OnPropertyChanged("Files");
            }
        }

        public ICommand BackCommand
        {
            get { return backCommand; }
            set
            {
                backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }

        public ICommand ForwardCommand
        {
            get { return forwardCommand; }
            set
            {
                forwardCommand = value;
                OnPropertyChanged("ForwardCommand");
            }
        }

        public ICommand RefreshCommand
        {
            get { return refreshCommand; }
            set
            {
                refreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }

        public ICommand TrashFolderCommand
        {
            get { return trashFolderCommand; }
            set
            {
                trashFolderCommand = value;
                OnPropertyChanged("TrashFolderCommand");
            }
        }

        public ICommand SearchFolderCommand
        {
            get { return searchFolderCommand; }
            set
            {
                searchFolderCommand = value;
                OnPropertyChanged("SearchFolderCommand");
            }
        }

        public ICommand HomeCommand
        {
            get { return homeCommand; }
            set
            {
                homeCommand = value;
                OnPropertyChanged("HomeCommand");
            }
        }

        public ICommand UploadCommand
        {
            get { return uploadCommand; }
            set
            {
                uploadCommand = value;
                OnPropertyChanged("UploadCommand");
            }
        }

        public ICommand NewFolderCommand
        {
            get { return newFolderCommand; }
            set
            {
                newFolderCommand = value;
                OnPropertyChanged("NewFolderCommand");
            }
        }

        /// <summary>
        /// Derived from the stack and never raised when the stack changes. GetFiles raises it once
        /// a load is published.
        /// </summary>
        public bool IsBackEnabled
        {
            get
            {
                return previousFolderIds.Any();
            }
        }

        public bool IsForwardEnabled
        {
            get
            {
                return nextFolderIds.Any();
            }
        }

        /// <summary>
        /// A null parameter counts as executable. An item without an Id, such as the unsaved
        /// new-folder item, cannot be opened.
        /// </summary>
        private bool CanOpen(FileViewModel file)
        {
            return file == null || !string.IsNullOrEmpty(file.Id);
        }

        /// <summary>
        /// A folder clears forward history, pushes the current folder and loads the chosen one. A
        /// file with a name and a download URL is queued for download to the path picked in the
        /// save dialog.
        /// </summary>
        private void Open(FileViewModel file)
        {
            if (file != null)
            {
                if (file.IsFolder)
                {
                    nextFolderIds.Clear();
                    previousFolderIds.Push(CurrentFolderId);
                    GetFiles(file.Id);
                }
                else
                {
                    if (!string.IsNullOrEmpty(file.FileName) && !string.IsNullOrEmpty(file.DownloadUrl))
                    {
                        SaveFileDialog dialog = new SaveFileDialog()
                        {
                            Title = "Save file to",
                            OverwritePrompt = true,
                            FileName = file.FileName
                        };
                        if (dialog.ShowDialog().Value)
                        {
                            DownloadQueue.QueueForDownload(file, dialog.FileName, 3);
                        }
                    }
                }
            }
        }

        private bool CanUpload(IEnumerable<FileInfo> files)
        {
            return files == null || files.Any();
        }

        /// <summary>
        /// Each file's full path goes to AddFile, so all of them upload into the current folder.
        /// </summary>
        private void Upload(IEnumerable<FileInfo> files)
        {
            if (files != null && files.Any())
            {
                files.ToList().ForEach(file => AddFile(file.FullName));
            }
        }

        private bool CanDelete(FileViewModel file)
        {
            return file == null || !string.IsNullOrEmpty(file.Id);
        }

        /// <summary>
        /// The prompt text depends on the view. After the user confirms, folders are still skipped,
        /// and a successful delete reloads the trash or the current folder.
        /// </summary>
        private void Delete(FileViewModel file)
        {
            if (MessageBox.Show(IsTrashView ? "Trash?" : "Delete?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (!file.IsFolder)
                {
                    if (file.Delete())
                        GetFiles(IsTrashView ? "trash" : CurrentFolderId);
                }
            }
        }

        private bool CanUnTrash(FileViewModel file)
        {
            return file == null || !string.IsNullOrEmpty(file.Id);
        }

        /// <summary>
        /// On success this always reloads the trash, because untrashing is only offered from that
        /// view.
        /// </summary>
        private void UnTrash(FileViewModel file)
        {
            if (MessageBox.Show("UnTrash?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (!file.IsFolder)
                {
                    if (file.UnTrash())
                        GetFiles("trash");
                }
            }
        }

        private bool CanEdit(FileViewModel file)
        {
            return file == null || !string.IsNullOrEmpty(file.Id);
        }

        private void Edit(FileViewModel file)
        {
            if (file != null)
            {
                file.IsEditing = true;
            }
        }

        /// <summary>
        /// IsEditing lets the unsaved new-folder item, which has no Id, be confirmed.
        /// </summary>
        private bool CanOk(FileViewModel file)
        {
            return file == null || file.IsEditing || !string.IsNullOrEmpty(file.Id);
        }

        /// <summary>
        /// A folder with no Id is created under the current folder; any other item is updated. On
        /// success the current folder is reloaded, which replaces the placeholder with the server's
        /// item.
        /// </summary>
        private void Ok(FileViewModel file)
        {
            if (file.IsFolder && string.IsNullOrEmpty(file.Id))
            {
                if (file.Create(CurrentFolderId))
                {
                    GetFiles(CurrentFolderId);
                }
            }
            else
            {
                if (file.Update())
                {
                    GetFiles(CurrentFolderId);
                }
            }
        }

        private bool CanCancel(FileViewModel file)
        {
            return file == null || file.IsEditing || !string.IsNullOrEmpty(file.Id);
        }

        /// <summary>
        /// Leaves edit mode. An item without an Id exists only locally, so it is dropped from the
        /// list.
        /// </summary>
        private void Cancel(FileViewModel file)
        {
            if (file != null)
            {
                file.IsEditing = false;
                if (string.IsNullOrEmpty(file.Id))
                {
                    Files.Remove(file);
                }
            }
        }

        /// <summary>
        /// "trash" is a special id that switches to the trash listing instead of naming a folder.
        /// </summary>
        private void GetFiles(string folderId)
        {
            IsBusy = true;
            IsTrashView = folderId == "trash";
            if (!IsTrashView) CurrentFolderId = folderId;
            int load = ++loadCount;
            // The filter is read now, so text typed after this call cannot change this load's
            // request.
            string query = IsSearching && !string.IsNullOrEmpty(SearchText) ? SearchText : null;
            Task.Factory.StartNew(() =>
            {
                List<FileViewModel> files = new List<FileViewModel>();
                GDriveFilesResponse response = null;
                try
                {
                    // Requests pages until none remain, each time putting the files gathered so
                    // far in front of the new page. Example: page 1 returns [A,B] with a token and
                    // page 2 returns [C] with no token, so the last response holds [A,B,C].
                    do
                    {
                        string pageToken = response == null ? null : response.NextPageToken;
                        GDriveFilesResponse page = folderId == "trash"
                            ? StorageServer.Current.GetTrashedFiles(query, pageToken, null)
                            : StorageServer.Current.GetFiles(folderId, query, pageToken, null, SortOrder.Title);
                        if (response != null)
                            page.Files.InsertRange(0, response.Files);
                        response = page;
                    }
                    while (response.NextPageToken != null);
                }
                catch (Exception ex)
                {
                    // Any exception is reported as an authentication failure and triggers
                    // shutdown. If the first request fails, response stays null, nothing is
                    // published and IsBusy stays true.
                    MessageBox.Show("Exception Caught: " + ex.ToString());
                    MessageBox.Show("Authentication failed. Application will shutdown");
                    Explorer.Application.App.InvokeShutDown();
                }
                // a later load (another folder, the trash or a new search) has started: its list wins
                if (response != null && load == loadCount)
                {
                    // The loop only ends when NextPageToken is null, so this stores the last
                    // response's token.
                    nextpageToken = response.NextPageToken;
                    // Every item gets its own set of commands bound to this instance's handlers,
                    // including UnTrash, whatever the view.
                    response.Files.ToList().ForEach((f) =>
                    {
                        FileViewModel vm = new FileViewModel(f);
                        vm.OpenCommand = new DownloadFileCommand(CanOpen, Open);
                        vm.EditCommand = new EditFileCommand(CanEdit, Edit);
                        vm.DeleteCommand = new DeleteFileCommand(CanDelete, Delete);
                        vm.OkCommand = new OkFileCommand(CanOk, Ok);
                        vm.CancelCommand = new CancelFileCommand(CanCancel, Cancel);
                        vm.UnTrashCommand = new UnTrashFileCommand(CanUnTrash, UnTrash);
                        files.Add(vm);
                    });
                    // Replaced as a whole rather than cleared and refilled, so the view gets one
                    // change notification.
                    Files = new ObservableCollection<FileViewModel>(files);
                    OnPropertyChanged("IsBackEnabled");
                    OnPropertyChanged("IsForwardEnabled");
                    // A load that has been superseded leaves IsBusy to the load that replaced it.
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// The current folder moves onto the forward stack before the previous one is loaded.
        /// </summary>
        private void GoBack()
        {
            if (previousFolderIds.Any())
            {
                nextFolderIds.Push(CurrentFolderId);
                GetFiles(previousFolderIds.Pop());
            }
        }

        /// <summary>
        /// Mirrors GoBack: the current folder goes onto the back stack.
        /// </summary>
        private void GoForward()
        {
            if (nextFolderIds.Any())
            {
                previousFolderIds.Push(CurrentFolderId);
                GetFiles(nextFolderIds.Pop());
            }
        }

        /// <summary>
        /// Both histories are cleared, so Home starts a fresh navigation.
        /// </summary>
        private void GoHome()
        {
            previousFolderIds.Clear();
            nextFolderIds.Clear();
            GetFiles("root");
        }

        /// <summary>
        /// The trash never enters history, because GetFiles leaves CurrentFolderId unchanged for
        /// it.
        /// </summary>
        private void GoTrash()
        {
            previousFolderIds.Clear();
            nextFolderIds.Clear();
            GetFiles("trash");
        }

        public bool IsUploading
        {
            get
            {
                return isUploading;
            }
            set
            {
                isUploading = value;
                this.OnPropertyChanged("IsUploading");
            }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                this.OnPropertyChanged("IsBusy");
            }
        }

        public bool IsTrashView
        {
            get
            {
                return isTrashView;
            }
            set
            {
                isTrashView = value;
                this.OnPropertyChanged("IsTrashView");
            }
        }

        public bool IsSearching
        {
            get
            {
                return isSearching;
            }
            // Turning search off clears the text and then reloads once without a filter. The text
            // is cleared after IsSearching is already false, so the SearchText setter does not
            // reload a second time. Turning search on loads nothing until text arrives.
            set
            {
                isSearching = value;
                this.OnPropertyChanged("IsSearching");
                if (!isSearching)
                {
                    this.SearchText = null;
                    GetFiles(IsTrashView ? "trash" : CurrentFolderId);
                }
            }
        }

        public string SearchText
        {
            get { return searchText; }
            // While searching, every change reloads. loadCount ensures only the result for the
            // latest text is shown.
            set
            {
                searchText = value;
                this.OnPropertyChanged("SearchText");
                if (IsSearching)
                {
                    GetFiles(IsTrashView ? "trash" : CurrentFolderId);
                }
            }
        }

        public int UploadPercentage
        {
            get { return uploadPercentage; }
            set
            {
                uploadPercentage = value;
                OnPropertyChanged("UploadPercentage");
            }
        }

        /// <summary>
        /// Reloads only when the given id is the current folder. Even when the trash is shown, this
        /// loads the folder and leaves the trash view.
        /// </summary>
        public void RefreshFolder(string id)
        {
            if (CurrentFolderId.Equals(id))
            {
                GetFiles(CurrentFolderId);
            }
        }

        /// <summary>
        /// Static, so callers need no instance. It relies on the shared upload view model, which
        /// the first runtime instance creates, and uploads to the folder that is current at call
        /// time.
        /// </summary>
        internal static void AddFile(string path)
        {
            UploadViewModel.AddFile(new UploadFileViewModel(path, CurrentFolderId));
        }
    }
}
