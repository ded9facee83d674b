/*
 * Drives a WPF license management window. It keeps observable lists of stand-alone, upgradeable
 * and network licenses, and turns the current selection into enable flags for the action buttons.
 * Online activate, return, upgrade, borrow and network-return operations share one path: a ...Run
 * method checks licenseOperationRunning, disables every action, records currentProduct, shows the
 * progress window and hands a ...Execute function to the single BackgroundWorker. The worker's
 * completion handler rebuilds the lists through InitProductLists, then reports "ok" or opens an
 * error dialog; only a result string starting with "ok" counts as success. Manual request and
 * response files, the repair and clean tools and the settings dialog run on the calling thread and
 * end by rebuilding the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CheckForUpdates.ViewModels;
using FlexNet;
using FnoLineItemData;
using log4net.Appender;
using LicenseManagementUtility.Models;
using LicenseManagementUtility.Utils;
using LicenseManagementUtility.Views;
using Microsoft.Win32;

namespace LicenseManagementUtility.ViewModels
{
    public partial class LicenseActionVM : VMBase
    {
        /// <summary>
        /// The main window. The selection setters clear its list views directly, and it is the
        /// owner of the dialogs opened here.
        /// </summary>
        private LicenseManagementView licenseManagementView;

        /// <summary>
        /// Product that the running background operation reports against. The completion handler
        /// opens the per-license error dialog for it when it is non-null, then resets it to null.
        /// Borrow and network return store a NetworkProduct here.
        /// </summary>
        private Product currentProduct;
        /// <summary>
        /// Target license of an upgrade. UpgradeLicensesRun builds it from the selected product's
        /// upgrade activation ID and name, and UpgradeLicensesExecute activates it.
        /// </summary>
        private StandAloneProduct upgradeProduct;
        /// <summary>
        /// When set, RemoveProductsExecute removes this product instead of the current selection.
        /// The worker completion handler calls RemoveProductsExecute after a successful run while
        /// it is still set, which is how an upgrade drops the old license.
        /// </summary>
        private StandAloneProduct removeProduct;
        /// <summary>
        /// Last product shown in the license operation error dialog. SendErrorToSupportExecute
        /// builds its report from it and only logs an error when it is null.
        /// </summary>
        private Product productWithErrors;

        public AddProduct AddActivationIDCommand { get; set; }
        /// <summary>
        /// Commands whose parameter is a Window cast it in their lambda and close that dialog
        /// themselves; the rest ignore the parameter.
        /// </summary>
        public CRelayCommand AddActivationID { get; set; }
        public CRelayCommand CopyToClipboard { get; set; }        
        public CRelayCommand ShowActivationIDView { get; set; }
        public CRelayCommand ShowBorrowView { get; set; }
        public CRelayCommand ShowLicenseRepairToolsView { get; set; }
        public CRelayCommand ShowDetails { get; set; }
        public CRelayCommand ShowSettings { get; set; }

        public CRelayCommand RemoveProducts { get; set; }
        public CRelayCommand ActivateLicenses { get; set; }
        public CRelayCommand ReturnLicenses { get; set; }
        public CRelayCommand UpgradeLicenses { get; set; }

        public CRelayCommand BorrowNetworkLicenses { get; set; }
        public CRelayCommand ReturnNetworkLicenses { get; set; }

        public CRelayCommand EmailReport { get; set; }
        public CRelayCommand SaveReport { get; set; }
        public CRelayCommand SendErrorToSupport { get; set; }

        public CRelayCommand ShowManualActivationView { get; set; }
        public CRelayCommand ShowManualReturnView { get; set; }
        public CRelayCommand GenerateActivationRequest { get; set; }
        public CRelayCommand ProcessActivationResponse { get; set; }
        public CRelayCommand GenerateReturnRequest { get; set; }
        public CRelayCommand ProcessReturnResponse { get; set; }
        public CRelayCommand CleanExpiredLicenses { get; set; }
        public CRelayCommand RepairDisabledLicenses { get; set; }     

        /// <summary>
        /// Backing field that is also read directly by ManuallyActivatableLicenses,
        /// ManuallyReturnableLicenses and RepairDisabledLicensesExecute, so they always see the
        /// list currently shown rather than a local copy.
        /// </summary>
        private ObservableCollection<StandAloneProduct> standAloneProducts;
        public ObservableCollection<StandAloneProduct> StandAloneProducts
        {
            get => standAloneProducts;
            set
            {
                // InitProductLists assigns whole new collections through this setter, so the
                // notification is what makes bindings switch to the new list.
                standAloneProducts = value;
                NotifyPropertyChanged("StandAloneProducts");
            }
        }

        private ObservableCollection<NetworkProduct> networkProducts;
        public ObservableCollection<NetworkProduct> NetworkProducts
        {
            get => networkProducts;
            set
            {
                networkProducts = value;
                NotifyPropertyChanged("NetworkProducts");
            }
        }

        private ObservableCollection<StandAloneProduct> upgradeableStandAloneProducts;
        public ObservableCollection<StandAloneProduct> UpgradeableStandAloneProducts
        {
            get => upgradeableStandAloneProducts;
            set
            {
                upgradeableStandAloneProducts = value;
                NotifyPropertyChanged("UpgradeableStandAloneProducts");
            }
        }

        /// <summary>
        /// Filled by TrustedStorageContents together with the two product lists, and passed to the
        /// Utils helpers that update or append products. It is recreated empty on every
        /// InitProductLists.
        /// </summary>
        private List<Product> allLocalProducts;

        public List<Product> AllLocalProducts => allLocalProducts;

        /// <summary>
        /// Counts only products in ActivatedObsoleteUpgradeable state, because those are the only
        /// ones InitProductLists adds to UpgradeableStandAloneProducts.
        /// </summary>
        public bool TSHasLicensesToUpgrade => UpgradeableStandAloneProducts.Count > 0;

        /// <summary>
        /// Activation IDs a manual activation can be generated for: deployed but not activated, or
        /// in Unknown or Unidentified state. This is the same rule ActivateActionEnabled uses in
        /// the SelectedStandAloneProduct setter.
        /// </summary>
        public List<string> ManuallyActivatableLicenses =>
            standAloneProducts.Where(
                lic =>
                    lic.State == LicenseState.DeployedActivatable || lic.State == LicenseState.Unknown ||
                    lic.State == LicenseState.Unidentified).Select(p => p.ActivationID).ToList();

        /// <summary>
        /// Activation IDs a manual return can be generated for: the three activated states. Unlike
        /// ReturnActionEnabled, it leaves out activated products whose state is Expired.
        /// </summary>
        public List<string> ManuallyReturnableLicenses =>
            standAloneProducts.Where(
                lic =>
                    lic.State == LicenseState.Activated || lic.State == LicenseState.ActivatedObsolete ||
                    lic.State == LicenseState.ActivatedObsoleteUpgradeable).Select(p => p.ActivationID).ToList();

        /// <summary>
        /// Re-evaluated on every read, so each caller gets the current time rather than a fixed
        /// startup value.
        /// </summary>
        public DateTime DefaultReturnDate => DateTime.Now;

        /// <summary>
        /// FirstBorrowDate is set to construction time. The SelectedNetworkProduct setter derives
        /// LastBorrowDate from it by adding the server's MaxBorrowTime in days.
        /// </summary>
        public DateTime FirstBorrowDate { get; set; }
        public DateTime LastBorrowDate { get; set; }

        private DateTime returnDate;
        /// <summary>
        /// Return date chosen in the borrow dialog. BorrowNetworkLicensesRun validates it, and
        /// BorrowNetworkLicensesExecute reads the returnDate field directly.
        /// </summary>
        public DateTime ReturnDateSelected
        {
            get => returnDate;
            set
            {
                returnDate = value;
                NotifyPropertyChanged("ReturnDateSelected");
            }
        }

        /// <summary>
        /// Validation text shown in the borrow dialog when the chosen date is rejected.
        /// ShowBorrowViewExecute clears it each time the dialog opens.
        /// </summary>
        private string returnDateNote;
        public string ReturnDateNote
        {
            get => returnDateNote;
            set
            {
                returnDateNote = value;
                NotifyPropertyChanged("ReturnDateNote");
            }
        }

        /// <summary>
        /// RepairNote and CleanNote receive a completion text when the repair or clean tool
        /// finishes. Opening the repair tools view resets both to empty.
        /// </summary>
        private string repairNote;
        public string RepairNote
        {
            get => repairNote;
            set
            {
                repairNote = value;
                NotifyPropertyChanged("RepairNote");
            }
        }

        private string cleanNote;
        public string CleanNote
        {
            get => cleanNote;
            set
            {
                cleanNote = value;
                NotifyPropertyChanged("CleanNote");
            }
        }

        /// <summary>
        /// The clean and repair buttons are switched off when their tool starts. They are only
        /// switched back on when ShowLicenseRepairToolsViewExecute opens the view again.
        /// </summary>
        private bool enableCleanButton;
        public bool EnableCleanButton
        {
            get => enableCleanButton;
            set
            {
                enableCleanButton = value;
                NotifyPropertyChanged("EnableCleanButton");
            }
        }

        private bool enableRepairButton;
        public bool EnableRepairButton
        {
            get => enableRepairButton;
            set
            {
                enableRepairButton = value;
                NotifyPropertyChanged("EnableRepairButton");
            }
        }

        /// <summary>
        /// Trimmed by AddActivationIDExecute before use, and reset to empty every time the add
        /// dialog opens.
        /// </summary>
        public string NewActivationID { get; set;} // new activation id
     
        public StandAloneProduct Product { get; set; }

        /// <summary>
        /// Backing field shared by SelectedStandAloneProduct and SelectedUpgradeableProduct, so a
        /// pick in either list replaces the other. The upgrade and remove paths read this field
        /// directly rather than the properties.
        /// </summary>
        private StandAloneProduct selectedStandAloneProduct;
        public StandAloneProduct SelectedStandAloneProduct
        {
            get => selectedStandAloneProduct;
            set
            {
                // Clears the upgrade list's selection first, so only one of the two lists appears
                // selected while both write to the same field.
                if (licenseManagementView.UpgradeProductListView.SelectedItem != null)
                {
                    licenseManagementView.UpgradeProductListView.SelectedItem = null;    
                }

                selectedStandAloneProduct = value;
                if (selectedStandAloneProduct != null)
                {
                    // Enable flags follow the product state. Example: an Expired product with
                    // IsActivated true enables Return and Remove but not Activate or Upgrade. A
                    // Disabled product enables none of the four.
                    ActivateActionEnabled =
                        selectedStandAloneProduct.State == LicenseState.DeployedActivatable ||
                        selectedStandAloneProduct.State == LicenseState.Unknown ||
                        selectedStandAloneProduct.State == LicenseState.Unidentified;
                    ReturnActionEnabled = selectedStandAloneProduct.State == LicenseState.Activated ||
                                          selectedStandAloneProduct.State == LicenseState.ActivatedObsolete ||
                                          selectedStandAloneProduct.State ==
                                          LicenseState.ActivatedObsoleteUpgradeable ||
                                          (selectedStandAloneProduct.IsActivated &&
                                           selectedStandAloneProduct.State == LicenseState.Expired);
                    // Remove is refused for the activated, obsolete-activated, broken and disabled
                    // states. RemoveProductsExecute checks state again itself, because the upgrade
                    // path calls it without going through this setter.
                    RemoveActionEnabled = !(selectedStandAloneProduct.State == LicenseState.Activated ||
                                            selectedStandAloneProduct.State == LicenseState.ActivatedObsolete ||
                                            selectedStandAloneProduct.State ==
                                            LicenseState.ActivatedObsoleteUpgradeable ||
                                            selectedStandAloneProduct.State == LicenseState.Broken ||
                                            selectedStandAloneProduct.State == LicenseState.Disabled);
                    UpgradeActionEnabled = (selectedStandAloneProduct.State ==
                                            LicenseState.ActivatedObsoleteUpgradeable);
                }
                else
                {
                    // UpgradeActionEnabled is not touched here, so when the selection is cleared
                    // it keeps the value from the previous selection.
                    ActivateActionEnabled = false;
                    ReturnActionEnabled = false;
                    RemoveActionEnabled = false;
                }
            }
        }

        /// <summary>
        /// Selection of the upgrade list. It shares selectedStandAloneProduct with
        /// SelectedStandAloneProduct and recomputes only the Upgrade flag, leaving Activate, Return
        /// and Remove as they were.
        /// </summary>
        public StandAloneProduct SelectedUpgradeableProduct
        {
            get => selectedStandAloneProduct;
            set
            {
                // Clears the main stand-alone list's selection so that the upgrade pick is the
                // only visible selection.
                if (licenseManagementView.StandAloneProductListView.SelectedItem != null)
                {
                    licenseManagementView.StandAloneProductListView.SelectedItem = null;
                }

                selectedStandAloneProduct = value;
                if (selectedStandAloneProduct != null)
                {
                    UpgradeActionEnabled = (selectedStandAloneProduct.State ==
                                            LicenseState.ActivatedObsoleteUpgradeable);
                }
            }
        }

        private NetworkProduct selectedNetworkProduct;
        public NetworkProduct SelectedNetworkProduct
        {
            get => selectedNetworkProduct;
            set
            {
                selectedNetworkProduct = value;
                if (selectedNetworkProduct != null)
                {
                    // Borrow is only offered for Borrowable products and return only for Borrowed
                    // ones; every other network state disables both.
                    BorrowActionEnabled = selectedNetworkProduct.State == LicenseState.Borrowable;
                    ReturnBorrowedActionEnabled = selectedNetworkProduct.State == LicenseState.Borrowed;
                    // The server is looked up by the product's ServerName on every selection
                    // change. Example: with MaxBorrowTime 30, LastBorrowDate becomes 30 days after
                    // FirstBorrowDate, which is the time this view model was built.
                    this.LastBorrowDate =
                        this.FirstBorrowDate.AddDays(
                            Utils.Utils.GetServerWithServerName(selectedNetworkProduct.ServerName).MaxBorrowTime);
                }
                else
                {
                    BorrowActionEnabled = false;
                    ReturnBorrowedActionEnabled = false;
                }
            }
        }

        private string selectedActivationID;
        /// <summary>
        /// Any assignment, including null, switches manual operation on. The manual view openers
        /// assign null and then clear enableManualOperation through the field, so their buttons
        /// start disabled until an ID is picked.
        /// </summary>
        public string SelectedActivationID
        {
            get => selectedActivationID;
            set
            {
                selectedActivationID = value;
                EnableManualOperation = true;
            }
        }

        private bool enableManualOperation;
        public bool EnableManualOperation
        {
            get => enableManualOperation;
            set
            {
                enableManualOperation = value;
                NotifyPropertyChanged("EnableManualOperation");
            }
        }

        /// <summary>
        /// CurrentLicenseInActivation, CurrentErrorMessage and CurrentDetailedErrorMessage raise no
        /// change notification. ShowLicenseOperationErrorWindow therefore sets them before creating
        /// the dialog binding reads them.
        /// </summary>
        private string currentLicenseInActivation;
        public string CurrentLicenseInActivation
        {
            get => currentLicenseInActivation;
            set => currentLicenseInActivation = value;
        }

        private string currentErrorMessage;
        public string CurrentErrorMessage
        {
            get => currentErrorMessage;
            set => currentErrorMessage = value;
        }

        private string currentDetailedErrorMessage;
        public string CurrentDetailedErrorMessage
        {
            get => currentDetailedErrorMessage;
            set => currentDetailedErrorMessage = value;
        }

        private bool enableNetworkLicenses;
        public bool EnableNetworkLicenses
        {
            get => enableNetworkLicenses;
            set
            {
                enableNetworkLicenses = value;
                NotifyPropertyChanged("EnableNetworkLicenses");
            }
        }

        /// <summary>
        /// Stored in the Settings singleton rather than in this class, so every reader shares one
        /// value. The constructor resets it to false at startup.
        /// </summary>
        public bool ConnectionToActivationServerWorks
        {
            get => Settings.Instance.ConnectionToActivationServerWorks;
            set
            {
                Settings.Instance.ConnectionToActivationServerWorks = value;
                NotifyPropertyChanged("ConnectionToActivationServerWorks");
            }
        }

        /// <summary>
        /// Read live from Settings on every access. ShowSettingsExecute raises its change
        /// notification after the settings dialog is accepted.
        /// </summary>
        public bool UseActivationServer => Settings.Instance.UseActivationServer;

        private bool activateActionEnabled;
        public bool ActivateActionEnabled
        {
            get => activateActionEnabled;
            set
            {
                activateActionEnabled = value;                
                NotifyPropertyChanged("ActivateActionEnabled");
            }
        }

        private bool returnActionEnabled;
        public bool ReturnActionEnabled
        {
            get => returnActionEnabled;
            set
            {
                returnActionEnabled = value;
                NotifyPropertyChanged("ReturnActionEnabled");
            }
        }

        private bool upgradeActionEnabled;
        public bool UpgradeActionEnabled
        {
            get => upgradeActionEnabled;
            set
            {
                upgradeActionEnabled = value;
                NotifyPropertyChanged("UpgradeActionEnabled");
            }
        }

        private bool borrowActionEnabled;
        public bool BorrowActionEnabled
        {
            get => borrowActionEnabled;
            set
            {
                borrowActionEnabled = value;
                NotifyPropertyChanged("BorrowActionEnabled");
            }
        }

        private bool returnBorrowedActionEnabled;
        public bool ReturnBorrowedActionEnabled
        {
            get => returnBorrowedActionEnabled;
            set
            {
                returnBorrowedActionEnabled = value;
                NotifyPropertyChanged("ReturnBorrowedActionEnabled");
            }
        }

        private bool removeActionEnabled;
        public bool RemoveActionEnabled
        {
            get => removeActionEnabled;
            set
            {
                removeActionEnabled = value;
                NotifyPropertyChanged("RemoveActionEnabled");
            }
        }

        /// <summary>
        /// Allows only one license operation at a time. SetLicenseOperationRunning sets it, the
        /// worker completion handler clears it, and every online ...Run method plus
        /// MainWindow_Closing check it.
        /// </summary>
        private bool licenseOperationRunning;

        private string rssMessage;
        public string RSSMessage
        {
            get => rssMessage;
            set
            {
                rssMessage = value;
                NotifyPropertyChanged("RSSMessage");
            }
        }

        private string rssMessageUri;
        public string RSSMessageUri
        {
            get => rssMessageUri;
            set
            {
                rssMessageUri = value;
                NotifyPropertyChanged("RSSMessageUri");
            }
        }

        public string RSSMessageColor { get; set; }

        /// <summary>
        /// The single worker that runs every online license operation. Its Argument is always a
        /// Func&lt;string&gt; whose result becomes the operation's result string.
        /// </summary>
        private BackgroundWorker activationWorker;
        /// <summary>
        /// Used with Dispatcher.BeginInvoke so that code running on the worker thread can set the
        /// progress label on the progress view's own thread.
        /// </summary>
        private delegate void UpdateProgressDelegate(string statusText);
        /// <summary>
        /// The progress window is created once and shown or hidden per operation rather than
        /// recreated.
        /// </summary>
        private Views.ActivationProgressView activationProgressView;
        private Dispatcher activationProgressViewDispatcher;

        /// <summary>
        /// Sets all flags and fields before wiring commands and events, because the first selection
        /// or command can arrive as soon as the view binds.
        /// </summary>
        public LicenseActionVM(LicenseManagementView view)
        {
            LMULog.LMULogger.Debug("LicenseActionVM init");
            licenseManagementView = view;
            returnDate = DefaultReturnDate;
            FirstBorrowDate = DateTime.Now;
            returnDateNote = String.Empty;
            cleanNote = String.Empty;
            repairNote = String.Empty;
            enableCleanButton = true;
            enableRepairButton = true;
            activateActionEnabled = false;
            returnActionEnabled = false;
            borrowActionEnabled = false;
            returnBorrowedActionEnabled = false;
            removeActionEnabled = false;
            upgradeActionEnabled = false;
            licenseOperationRunning = false;
            enableManualOperation = false;
            selectedStandAloneProduct = null;
            selectedNetworkProduct = null;
            currentProduct = null;
            upgradeProduct = null;
            removeProduct = null;
            RSSMessageColor = "#DC2933";
            // Connection state always starts false, whatever Settings held before.
            Settings.Instance.ConnectionToActivationServerWorks = false;

            StandAloneProducts = new ObservableCollection<StandAloneProduct>();
            allLocalProducts = new List<Product>();
            NetworkProducts = new ObservableCollection<NetworkProduct>();
            UpgradeableStandAloneProducts = new ObservableCollection<StandAloneProduct>();

            // These handlers are attached only to the collections created here. InitProductLists
            // later replaces the collections without reattaching them and relies on the property
            // setters for notification instead.
            StandAloneProducts.CollectionChanged += StandAloneProducts_CollectionChanged;
            NetworkProducts.CollectionChanged += NetworkProducts_CollectionChanged;
            UpgradeableStandAloneProducts.CollectionChanged += UpgradeableStandAloneProducts_CollectionChanged;

            NewActivationID = String.Empty;
            AddActivationIDCommand = new AddProduct();
            AddActivationIDCommand.ViewModel = this;
            // The command parameter is the add dialog, which AddActivationIDExecute closes when it
            // is done.
            AddActivationID = new CRelayCommand(window => AddActivationIDExecute((Window) window));
            CopyToClipboard = new CRelayCommand(param => CopyToClipboardExecute());            
            ActivateLicenses = new CRelayCommand(param => ActivateLicensesRun());
            ReturnLicenses = new CRelayCommand(param => ReturnLicensesRun());
            UpgradeLicenses = new CRelayCommand(param => UpgradeLicensesRun());

            BorrowNetworkLicenses = new CRelayCommand(window => BorrowNetworkLicensesRun((Window) window));
            ReturnNetworkLicenses = new CRelayCommand(param => ReturnNetworkLicensesRun());

            ShowManualActivationView = new CRelayCommand(param => ShowManualActivationViewExecute());
            ShowManualReturnView = new CRelayCommand(param => ShowManualReturnViewExecute());
            GenerateActivationRequest = new CRelayCommand(window => GenerateActivationRequestExecute((Window) window));
            ProcessActivationResponse = new CRelayCommand(param => ProcessActivationResponseExecute());
            GenerateReturnRequest = new CRelayCommand(window => GenerateReturnRequestExecute((Window) window));
            ProcessReturnResponse = new CRelayCommand(param => ProcessReturnResponseExecute());
            RemoveProducts = new CRelayCommand(param => RemoveProductsExecute());
            CleanExpiredLicenses = new CRelayCommand(param => CleanExpiredLicensesExecute());
            RepairDisabledLicenses = new CRelayCommand(param => RepairDisabledLicensesExecute());
            SaveReport = new CRelayCommand(param => SaveReportExecute());
            EmailReport = new CRelayCommand(param => EmailReportExecute());
            SendErrorToSupport = new CRelayCommand(window => SendErrorToSupportExecute((Window)window));
            ShowSettings = new CRelayCommand(param => ShowSettingsExecute());
            ShowActivationIDView = new CRelayCommand(param => ShowActivationIDViewExecute());
            ShowBorrowView = new CRelayCommand(param => ShowBorrowViewExecute());
            ShowDetails = new CRelayCommand(param => ShowDetailsExecute());
            ShowLicenseRepairToolsView = new CRelayCommand(param => ShowLicenseRepairToolsViewExecute());
            
            // Created hidden. Its Dispatcher is captured here, on the thread building the view
            // model, so background code can post label updates to it.
            activationProgressView = new Views.ActivationProgressView {Visibility = Visibility.Hidden};
            activationProgressViewDispatcher = activationProgressView.Dispatcher;

            // Enable network licenses from settings
            enableNetworkLicenses = Settings.Instance.UseNetworkLicenses;

            // Requires Application.Current.MainWindow to exist when the view model is built.
            // Closing is then vetoed while an operation runs.
            Application.Current.MainWindow.Closing += MainWindow_Closing;

            // backgroundworker to handle all Activation operations to avoid GUI blocking
            activationWorker = new BackgroundWorker {WorkerSupportsCancellation = true, WorkerReportsProgress = true};
            // DoWork runs the passed function on a thread-pool thread and stores its string as
            // Result. An exception thrown by the function is kept by the worker and only surfaces
            // when Result is read in the completion handler.
            activationWorker.DoWork +=
                (sender, e) => { e.Result = ((Func<string>) e.Argument)(); };

            // The progress view's Cancel event asks the worker to cancel.
            activationProgressView.Cancel += CancelProcess;

            // Runs on the thread that started the worker. It always clears the running flag and
            // rebuilds the lists from storage first, so the display matches storage whether the
            // operation succeeded or failed.
            activationWorker.RunWorkerCompleted += (s, args) =>
            {
                licenseOperationRunning = false;
                InitProductLists(true);
                NotifyPropertyChanged("StandAloneProducts");
                NotifyPropertyChanged("NetworkProducts");

                string result = null;
                try
                {
                    // Reading Result rethrows any exception from DoWork wrapped in a
                    // TargetInvocationException. That is why the read sits inside try, and why the
                    // inner exception's message is appended below.
                    if (args != null && args.Result != null)
                    {
                        result = args.Result as string;
                    }
                }
                catch (Exception ex)
                {
                    result =
                        $"Internal error. Thread ended with an error: {ex.Message} {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}.";
                    // With a current product, the error text is appended to its Message so the
                    // per-license dialog opened below shows it.
                    if (currentProduct != null)
                    {
                        currentProduct.Message += result;
                    }

                    LMULog.LMULogger.Error(result);
                }

                // Success test. Example: ActivateLicensesExecute returns "ok" followed by whatever
                // ActivateProduct returned, so the result starts with "ok". On failure the result
                // is the product's Message instead.
                if (result != null && result.StartsWith("ok"))
                {
                    activationProgressView.ProgressLabel = "ok";
                    // Keeps the "ok" label in place for two seconds before hiding the progress
                    // window. The pause runs on the thread handling completion.
                    System.Threading.Thread.Sleep(2000);

                    activationProgressView.Visibility = Visibility.Hidden;
                    // After a successful upgrade, removeProduct holds the old, returned license,
                    // which is removed from the list now.
                    if (removeProduct != null)
                    {
                        RemoveProductsExecute();
                    }
                }
                else
                {
                    activationProgressView.Visibility = Visibility.Hidden;
                    // Without a current product, the raw result string is shown, or a generic text
                    // when there is none. With one, the per-license dialog shows that product's
                    // Message and DetailedMessage.
                    if (currentProduct == null)
                    {
                        if (result != null)
                        {
                            ShowLMUErrorWindow(result, "Error", licenseManagementView, true);
                        }
                        else
                        {
                            ShowLMUErrorWindow("Uknown error, see log file.",
                                LicenseManagementUtility.Properties.Resources.ActivationFailed, licenseManagementView,
                                true);
                        }
                    }
                    else
                    {
                        ShowLicenseOperationErrorWindow(currentProduct);
                    }
                }

                // Cleared so that a later error report does not refer to this finished operation.
                currentProduct = null; // activation operation done
            };
        }

        /// <summary>
        /// RunWorkerAsync throws on a busy worker, so a second request is dropped here without
        /// starting anything.
        /// </summary>
        private void StartWorker(Func<string> func)
        {
            if (activationWorker.IsBusy)
            {
                return;
            }

            activationWorker.RunWorkerAsync(func);
        }

        private void StandAloneProducts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-raises the property notification for each edit of the original collection.
            NotifyPropertyChanged("StandAloneProducts");
        }

        private void NetworkProducts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("NetworkProducts");
        }

        private void UpgradeableStandAloneProducts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("UpgradeableStandAloneProducts");
        }

        /// <summary>
        /// Disables every action at once and shows the wait cursor. The flags come back only when a
        /// selection setter runs again. InitProductLists, called from the completion handler,
        /// restores the default cursor.
        /// </summary>
        private void SetLicenseOperationRunning()
        {
            licenseOperationRunning = true;
            ActivateActionEnabled = false;
            ReturnActionEnabled = false;
            BorrowActionEnabled = false;
            ReturnBorrowedActionEnabled = false;
            RemoveActionEnabled = false;
            UpgradeActionEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        /// <summary>
        /// Rebuilds the four lists in two independent halves. First, stand-alone products are read
        /// from trusted storage and merged with server data. Second, borrowable network products
        /// are fetched from the license servers. A failure in either half is logged and shown in an
        /// error window without stopping the other half.
        /// </summary>
        public void InitProductLists(bool update)
        {
            LMULog.LMULogger.Debug("InitProductLists start");

            // reset lists to active product, and borrowable network products
            StandAloneProducts = new ObservableCollection<StandAloneProduct>();
            NetworkProducts = new ObservableCollection<NetworkProduct>();
            allLocalProducts = new List<Product>();
            UpgradeableStandAloneProducts = new ObservableCollection<StandAloneProduct>();

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;


            ////// get stand-alone products           
            LMULog.LMULogger.Debug("Get licenses from trusted storage.");
            try
            {
                // Fills the just-created stand-alone and network collections and the all-products
                // list in one call. The fields are passed because they point at the same new
                // objects the properties now hold.
                FlexnetUtility.Instance.TrustedStorageContents(standAloneProducts, networkProducts, AllLocalProducts);

                // remove disabled duplicates of active stand alone products
                Utils.Utils utils = new Utils.Utils();
                // Replaces the collection with a copy from which disabled duplicates have been
                // removed. Everything after this line works on the replacement.
                StandAloneProducts = new ObservableCollection<StandAloneProduct>(
                    Utils.Utils.RemoveDisabledDuplicates(StandAloneProducts.ToList()));

                // update all stand-alone license data from the server
                foreach (StandAloneProduct pr in StandAloneProducts)
                {
                    // Asks the server for fresh data using an instance of the Utils helper. A null
                    // result means the server data could not be fetched, and the activation server
                    // stored in settings for this ID is used instead, but only when that entry is
                    // not empty.
                    StandAloneProduct spr = utils.UpdateDataFromServer(pr, allLocalProducts);
                    if (spr == null)
                    {
                        // failed to get FNO data from server. Try to fetch activation server URL from settings
                        ActivationServer server = Settings.Instance.GetActivationServer(pr.ActivationID);
                        if (!server.IsEmpty())
                        {
                            pr.ActivationServer = server;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(spr.Name))
                        {
                            pr.Name = spr.Name;
                        }

                        pr.ActivationServer = spr.ActivationServer;

                        // check state
                        if (!spr.State.Equals(pr.State))
                        {
                            if (spr.State.Equals(LicenseState.Obsolete) && pr.State.Equals(LicenseState.Activated))
                                    pr.State = LicenseState.ActivatedObsolete;
                            else if (spr.State.Equals(LicenseState.ObsoleteUpgradeable) && pr.State.Equals(LicenseState.Activated))
                                    pr.State = LicenseState.ActivatedObsoleteUpgradeable;
                            else if (spr.State.Equals(LicenseState.ObsoleteUpgradeable) && 
                                         !pr.State.Equals(LicenseState.Activated) && 
                                         !pr.State.Equals(LicenseState.ActivatedObsoleteUpgradeable))
                                pr.State = LicenseState.Obsolete;
                            else if (spr.State.Equals(LicenseState.DeployedActivatable) && pr.State.Equals(LicenseState.Activated))
                                    pr.State = LicenseState.ActivatedLocallyReturnedInServer;

                            // Upgrade data is copied only inside the differing-state branch, and
                            // only when the local product ends up ActivatedObsoleteUpgradeable.
                            // Example: local ActivatedObsoleteUpgradeable and server
                            // ObsoleteUpgradeable differ, no rule above changes the state, so the
                            // upgrade ID, name and activatable flag are copied.
                            if (spr.HasUpgrade)
                            {
                                if (pr.State.Equals(LicenseState.ActivatedObsoleteUpgradeable))
                                {
                                    pr.UpgradeProductActivationId = spr.UpgradeProductActivationId;
                                    pr.UpgradeProductIsActivatable = spr.UpgradeProductIsActivatable;
                                    pr.UpgradeProductName = spr.UpgradeProductName;
                                    pr.HasUpgrade = spr.HasUpgrade;
                                }
                            }
                        }
                    }
                }


                // The upgrade list is built from the merged states and holds the same objects as
                // the stand-alone list, so edits to a product show in both.
                foreach (StandAloneProduct prod in standAloneProducts.Where(prod => prod.State.Equals(LicenseState.ActivatedObsoleteUpgradeable)))
                {
                    UpgradeableStandAloneProducts.Add(prod);
                }
                // Runs after the upgrade list is built, so products appended here do not appear in
                // the upgrade list.
                utils.AppendAddedLicenses(StandAloneProducts, Settings.Instance.UseActivationServer, AllLocalProducts);
            }
            catch (Exception ee)
            {
                // Only the stand-alone half stops here. The network half below still runs.
                string msg = LicenseManagementUtility.Properties.Resources.GetTrustedStorageContentFailed + ":" +
                             Environment.NewLine + ee.Message + Environment.NewLine;
                LMULog.LMULogger.Error(msg);
                ShowLMUErrorWindow(msg, LicenseManagementUtility.Properties.Resources.ActivatedLicensesListInitializationFailed, licenseManagementView, true);
            }

            /////////////// get network products
            LMULog.LMULogger.Debug("Get network licenses from license server.");
            try
            {
                // Network servers are only contacted when network licenses are enabled in
                // settings.
                if (Settings.Instance.UseNetworkLicenses)
                {
                    List<ConnectionException> exceptions = GetBorrowableLicensesFromLicenseServer();

                    // if a server failed, throw the first exception
                    if (exceptions.Any())
                    {
                        throw exceptions.First();
                    }
                }
            }
            catch (ConnectionException ex)
            {
                // ConnectionException carries the failing server's name and port. Any other
                // exception falls back to the configured license server address and borrow port in
                // the message.
                string result = string.Format(LicenseManagementUtility.Properties.Resources.CantConnectToLicenseServerError,
                    ex.ServerName, ex.ServerPort);
                result += Environment.NewLine + Environment.NewLine +
                          string.Format(LicenseManagementUtility.Properties.Resources.ErrorDetails, ex.Message);
                LMULog.LMULogger.Error(result);
                ShowLMUErrorWindow(result, LicenseManagementUtility.Properties.Resources.NetworkLicenseListInitializationFailed, licenseManagementView, true);
            }
            catch (Exception ee)
            {
                string result = string.Format(LicenseManagementUtility.Properties.Resources.CantConnectToLicenseServerError,
                    Settings.Instance.NetworkLicenseServerAddress,
                    Settings.Instance.NetworkLicenseBorrowPort);
                result += Environment.NewLine + string.Format(LicenseManagementUtility.Properties.Resources.ErrorDetails, ee.Message);
                LMULog.LMULogger.Error(result);
                ShowLMUErrorWindow(result, LicenseManagementUtility.Properties.Resources.NetworkLicenseListInitializationFailed, licenseManagementView, true);
            }

            // Network licenses are only switched on here, never off. Switching them off happens in
            // ShowSettingsExecute.
            if (NetworkProducts.Any())
            {
                EnableNetworkLicenses = true;
            }

            Mouse.OverrideCursor = DefaultCursor;

            LMULog.LMULogger.Debug("InitProductLists end");
        }

        /// <summary>
        /// Collects borrowable products from all configured servers, passing in a list that
        /// receives one ConnectionException per failing server. Candidates are checked against
        /// NetworkProducts as it stood before this call, so a candidate whose activation ID is
        /// already listed from storage is skipped. Two candidates sharing an ID that is not yet
        /// listed are both added, because new items are appended only after the whole check.
        /// </summary>
        private List<ConnectionException> GetBorrowableLicensesFromLicenseServer()
        {
            List<ConnectionException> exceptions = new List<ConnectionException>();

            var list =
                FlexnetUtility.Instance.GetBorrowableLicensesFromLicenseServers(exceptions);

            // check for duplicates
            List<NetworkProduct> products = new List<NetworkProduct>();
            foreach (NetworkProduct borrowCand in list)
            {
                var dup = false;
                foreach (NetworkProduct pr in NetworkProducts)
                {
                    if (pr.ActivationID.Equals(borrowCand.ActivationID))
                    {
                        dup = true;
                        break;
                    }
                }

                if (!dup)
                {
                    products.Add(borrowCand);
                }
            }

            foreach (var product in products)
            {
                NetworkProducts.Add(product);
            }

            return exceptions;
        }

        public void DisposeFlexnetLibraries()
        {
            FlexnetUtility.Instance.DisposeFlexnetLibraries();
        }

        private void AddActivationIDExecute(Window addActivationIDWindow)
        {
            // Trims surrounding spaces, adds with warnings shown, and closes the dialog whatever
            // the outcome.
            NewActivationID = NewActivationID.Trim();
            Mouse.OverrideCursor = Cursors.Wait;
            AddActivationIDToStandAloneProducts(NewActivationID, true);
            Mouse.OverrideCursor = DefaultCursor;
            addActivationIDWindow.Close();
        }

        /// <summary>
        /// Checks run in a fixed order: empty ID, virtual machine, duplicate ID, then server data.
        /// Each failing check logs, shows a window only when showWarningMessages is true, and
        /// returns without adding anything.
        /// </summary>
        private void AddActivationIDToStandAloneProducts(string activationID, bool showWarningMessages)
        {
            StandAloneProduct product;

            if (String.IsNullOrEmpty(activationID))
            {
                string info = string.Format(LicenseManagementUtility.Properties.Resources.ActivationIDIsEmpty, activationID);
                LMULog.LMULogger.Info(info);
                if (showWarningMessages)
                {
                ShowLMUErrorWindow(info, null, licenseManagementView, true);}
                return;
            }

            if (Utils.Utils.RunningOnVirtualMachine())
            {
                LMULog.LMULogger.Error(LicenseManagementUtility.Properties.Resources.StandAloneLicensesDoesNotWorkInVirtualMachine);
                if (showWarningMessages)
                {
                ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.StandAloneLicensesDoesNotWorkInVirtualMachine, string.Empty, licenseManagementView, true);}
                return;
            }

            // check for duplicates
            List<string> activationIDs = StandAloneProducts.Select(p => p.ActivationID).ToList();
            // Exact, case-sensitive comparison, so "ABC" and "abc" count as different activation
            // IDs.
            string foundActID = activationIDs.Find(a => a.Equals(activationID));
            if (foundActID != null)
            {
                string info = string.Format(LicenseManagementUtility.Properties.Resources.ActivationIDAlreadyAdded, activationID);
                LMULog.LMULogger.Info(info);
                if (showWarningMessages)
                {
                    ShowLMUErrorWindow(info, null, licenseManagementView, true);
                }
                return;
            }

            // Without an activation server, the product is added with only its activation ID.
            product = new StandAloneProduct() {ActivationID = activationID};
            if (Settings.Instance.UseActivationServer)
            {
                FNOLineItemDataConnector fno = new FNOLineItemDataConnector();
                var fnoData = fno.GetProductData(ref product);
                // When the server data cannot be fetched or appended, the product's Message is
                // shown but the product is still added below. Only the network-name check returns
                // without adding.
                if (fnoData == null || !Utils.Utils.AppendFNODataToProduct(fnoData, ref product, AllLocalProducts))
                {
                    if (showWarningMessages)
                    {
                    ShowLMUErrorWindow(product.Message, null, licenseManagementView, true);
                    }
                }
                else
                {
                    // Any name containing "network" in any casing is rejected as the wrong license
                    // model. For example, a product named "Design Network Seat" is not added.
                    if (product.Name.ToLower().Contains("network"))
                    {
                        string info = string.Format(LicenseManagementUtility.Properties.Resources.WrongLicenseModel, product.Name);
                        LMULog.LMULogger.Info(info);
                        if (showWarningMessages)
                        {
                            ShowLMUErrorWindow(info, null, licenseManagementView, true);
                        }
                        return;
                    }
                }
            }

            StandAloneProducts.Add(product);

            // Persists the activation servers of the whole stand-alone list after each successful
            // add.
            Utils.Utils.StoreStandAloneServers(StandAloneProducts);
        }
        
        private void CopyToClipboardExecute()
        {
            if (this.SelectedStandAloneProduct == null)
            {
                return;
            }

            // Clipboard.SetText throws while another process holds the clipboard, so it is tried
            // up to ten times, 10 ms apart (about 100 ms in total). The warning below is shown
            // only when all attempts fail.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Clipboard.SetText(this.SelectedStandAloneProduct.ActivationID);
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }

                return;
            }

            // DefaultDesktopOnly shows the warning on the default desktop without an owner window.
            MessageBox.Show(LicenseManagementUtility.Properties.Resources.CannotOpenClipboard,
                LicenseManagementUtility.Properties.Resources.BelviLixLicenseManagementUtility,
                MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK,
                MessageBoxOptions.DefaultDesktopOnly);
        }

        private void ActivateLicensesRun()
        {
            if (this.licenseOperationRunning)
            {
                return;
            }

            // Without an activation server, activation goes through the manual request and
            // response dialog instead.
            if (!Settings.Instance.UseActivationServer)
            {
                ShowManualActivationViewExecute();
                return;
            }

            // Refused on a virtual machine before any state changes, so no operation is marked as
            // running.
            if (Utils.Utils.RunningOnVirtualMachine())
            {
                LMULog.LMULogger.Error(string.Format(LicenseManagementUtility.Properties.Resources.StandAloneLicensesDoesNotWorkInVirtualMachine + "License {0} Activation ID: {1}.", this.SelectedStandAloneProduct.Name, SelectedStandAloneProduct.ActivationID));
                ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.StandAloneLicensesDoesNotWorkInVirtualMachine, string.Empty, licenseManagementView, true);
                return;
            }

            // allow only one license operation at time
            SetLicenseOperationRunning();
            // Captured on the UI thread before the worker starts, so the completion handler
            // reports against this product.
            currentProduct = SelectedStandAloneProduct;

            //show busy ui
            ShowProgressWindow(LicenseManagementUtility.Properties.Resources.ConnectingToServer);

            // run activation on another thread
            StartWorker(ActivateLicensesExecute);
        }

        /// <summary>
        /// Runs on the worker thread. It returns "ok" followed by ActivateProduct's string on
        /// success. On failure it returns the product's Message, after filling Message and
        /// DetailedMessage for the error dialog.
        /// </summary>
        private string ActivateLicensesExecute()
        {
            string result = "ok";

            UpdateProgressDelegate updateProgressDelegate = new UpdateProgressDelegate(UpdateProgress);

            if (this.SelectedStandAloneProduct == null)
            {
                return LicenseManagementUtility.Properties.Resources.SelectProductToActivate;
            }

            StandAloneProduct prod = SelectedStandAloneProduct;

            try
            {
                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.ActivateProduct, prod.Name, prod.ActivationID,
                    prod.State));
                // show activation form
                activationProgressViewDispatcher.BeginInvoke(updateProgressDelegate,
                    LicenseManagementUtility.Properties.Resources.ActivationInProgress);
                // Resets the shared utility before each call, so state from an earlier operation
                // does not carry over.
                FlexnetUtility.Instance.Reset();
                result += FlexnetUtility.Instance.ActivateProduct(prod.ActivationID, prod.ActivationServer.ActivationServerUrl);
                activationProgressViewDispatcher.BeginInvoke(updateProgressDelegate,
                    LicenseManagementUtility.Properties.Resources.ActivationSuccessful);
                OpLog.OperationsLogger.WriteLog("Activate", prod.ActivationID, prod.Name);
                // The state change is on the in-memory product only; the completion handler's
                // InitProductLists then reloads every product from storage.
                prod.State = LicenseState.Activated;
                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.ActivatedProduct, prod.Name, prod.ActivationID,
                    prod.State));
            }
            catch (CreateClientException e1)
            {
                prod.Message = LicenseManagementUtility.Properties.Resources.ActivationFailed + ": " + LicenseManagementUtility.Properties.Resources.ActivationApplicationInitFailed;
                prod.DetailedMessage = e1.Message + Environment.NewLine +
                                       (e1.InnerException != null ? e1.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (SendRequestException e2)
            {
                // For a failed request, the user-facing text comes from the utility's last
                // recorded error rather than from the exception.
                ErrorMessageContainer error = FlexnetUtility.Instance.GetLastError();
                prod.Message = LicenseManagementUtility.Properties.Resources.ActivationFailed + ": " + error.ErrorMessage;
                prod.DetailedMessage = error.DetailedErrorMessage + Environment.NewLine +
                                       (e2.InnerException != null ? e2.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (Exception e)
            {
                // Any other exception uses the unknown-error prefix, and the inner exception's
                // message becomes the detailed text.
                prod.Message = LicenseManagementUtility.Properties.Resources.ActivationFailedUnkownError + ": " + e.Message;
                prod.DetailedMessage = e.InnerException != null ? e.InnerException.Message : string.Empty;
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }

            return result;
        }

        private void ReturnLicensesRun()
        {
            if (this.licenseOperationRunning)
            {
                return;
            }

            // manual operation
            if (!Settings.Instance.UseActivationServer)
            {
                ShowManualReturnViewExecute();
                return;
            }

            // allow only one license operation at time
            SetLicenseOperationRunning();
            currentProduct = SelectedStandAloneProduct;

            //show busy ui
            ShowProgressWindow(LicenseManagementUtility.Properties.Resources.ConnectingToServer);

            // run return on another thread
            StartWorker(ReturnLicensesExecute);
        }

        /// <summary>
        /// Returns exactly "ok" on success, with nothing appended. UpgradeLicensesExecute relies on
        /// that exact value when it returns the old license first.
        /// </summary>
        private string ReturnLicensesExecute()
        {
            string result = "ok";

            UpdateProgressDelegate updateProgressDelegate = new UpdateProgressDelegate(UpdateProgress);

            if (this.SelectedStandAloneProduct == null)
            {
                return LicenseManagementUtility.Properties.Resources.SelectProductToReturn;
            }

            StandAloneProduct prod = SelectedStandAloneProduct;

            try
            {
                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.ReturnProduct, prod.Name, prod.ActivationID,
                    prod.State));

                // show activation dialog
                activationProgressViewDispatcher.BeginInvoke(updateProgressDelegate, Properties.Resources.Returning);

                string activationID = prod.ActivationID;
                FlexnetUtility.Instance.Reset();
                // Set after Reset so that the return call carries this product's fulfillment ID.
                FlexnetUtility.Instance.FulfillmentId = prod.FulfillmentID;
                FlexnetUtility.Instance.ReturnProduct(activationID, prod.ActivationServer.ActivationServerUrl);

                activationProgressViewDispatcher.BeginInvoke(updateProgressDelegate, Properties.Resources.ReturnSuccessful);

                OpLog.OperationsLogger.WriteLog("Return", prod.ActivationID, prod.Name);
                // A returned license is marked DeployedActivatable, the state in which Activate is
                // offered again.
                prod.State = LicenseState.DeployedActivatable;
                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.ReturnedProduct, prod.Name, prod.ActivationID, prod.State));
            }
            catch (CreateActReturnException e1)
            {
                prod.Message = LicenseManagementUtility.Properties.Resources.ReturnFailed + ": " + LicenseManagementUtility.Properties.Resources.ReturnApplicationInitFailed;
                prod.DetailedMessage = e1.Message + Environment.NewLine +
                                       (e1.InnerException != null ? e1.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (ActivationReturnException e2)
            {
                ErrorMessageContainer error = FlexnetUtility.Instance.GetLastError();
                // For a return exception, the summary uses the exception's own message, while the
                // detailed text joins the last error's message, its detail and any inner exception
                // message.
                prod.Message = LicenseManagementUtility.Properties.Resources.ReturnFailed + ": " + e2.Message;
                prod.DetailedMessage = error.ErrorMessage + Environment.NewLine + error.DetailedErrorMessage
                                       + Environment.NewLine + (e2.InnerException != null ? e2.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (SendActReturnException e3)
            {
                ErrorMessageContainer error = FlexnetUtility.Instance.GetLastError();

                prod.Message = LicenseManagementUtility.Properties.Resources.ReturnFailed + ": " + error.ErrorMessage;
                prod.DetailedMessage = error.DetailedErrorMessage + Environment.NewLine +
                                       (e3.InnerException != null ? e3.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (Exception e)
            {
                prod.Message = LicenseManagementUtility.Properties.Resources.ReturnFailed + ": " + e.Message;
                prod.DetailedMessage = e.InnerException != null ? e.InnerException.Message : string.Empty;
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }

            return result;
        }

        private void UpgradeLicensesRun()
        {
            //upgrade only works when activation server is used
            if (this.licenseOperationRunning)
            {
                return;
            }

            // Upgrade requires an activation server; offline, the user is told to return the
            // license and activate manually.
            if (!Settings.Instance.UseActivationServer)
            {
                ShowLMUErrorWindow(
                    "License upgrade is not possible offline. Return license manually and activate new license.",
                    "Offline upgrade is not possible.",
                    licenseManagementView, true);
                return;
            }

            // allow only one license operation at time
            SetLicenseOperationRunning();

            LMULog.LMULogger.Info(string.Format("Upgrade started to product {0},{1} state {2}.",
                selectedStandAloneProduct.Name, selectedStandAloneProduct.ActivationID, this.selectedStandAloneProduct.State));

            currentProduct = selectedStandAloneProduct;

            // The target is built from only the upgrade activation ID and name recorded on the
            // selected product.
            this.upgradeProduct = new StandAloneProduct()
            {
                ActivationID = selectedStandAloneProduct.UpgradeProductActivationId,
                Name = selectedStandAloneProduct.UpgradeProductName
            };

            // A product in this state has nothing to return, so it is removed from the list at
            // once, and errors are then reported against the new license.
            if (selectedStandAloneProduct.State.Equals(LicenseState.ObsoleteUpgradeable))
            {
                removeProduct = selectedStandAloneProduct;
                RemoveProductsExecute();
                currentProduct = upgradeProduct;
            }

            // Adds the upgrade ID to the list silently. An empty, duplicate or network-named ID
            // just returns without a message.
            AddActivationIDToStandAloneProducts(upgradeProduct.ActivationID, false);

            //show busy ui
            ShowProgressWindow(LicenseManagementUtility.Properties.Resources.ConnectingToServer);

            // run activation on another thread
            StartWorker(UpgradeLicensesExecute);
        }

        /// <summary>
        /// Runs on the worker thread. If the selected product is activated and upgradeable, it is
        /// returned first and the upgrade stops on any result other than "ok". After a successful
        /// return, it is marked for removal once the worker completes. Then the upgrade target is
        /// activated, with the same error handling as ActivateLicensesExecute.
        /// </summary>
        private string UpgradeLicensesExecute()
        {
            string result = "ok";

            FlexnetUtility.Instance.Reset();

            //if selected activated-obsolete-upgradeable, return first
            if (this.selectedStandAloneProduct != null)
            {
                if (this.selectedStandAloneProduct.State.Equals(LicenseState.ActivatedObsoleteUpgradeable))
                {
                    result = ReturnLicensesExecute();
                    if (result != "ok")
                    {
                        return result;
                    }

                    removeProduct = selectedStandAloneProduct;
                }
            }

            // The return's "ok" was only a gate, so the result is reset before the activation
            // appends its own text.
            result = "ok";
            UpdateProgressDelegate updateProgressDelegate = new UpdateProgressDelegate(UpdateProgress);

            //activate new license
            try
            {
                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.ActivateProduct, upgradeProduct.Name,
                    upgradeProduct.ActivationID,
                    this.upgradeProduct.State));

                // show activation form
                activationProgressViewDispatcher.BeginInvoke(updateProgressDelegate,
                    LicenseManagementUtility.Properties.Resources.UpgradeInProgress);
                result +=
                    FlexnetUtility.Instance.ActivateProduct(upgradeProduct.ActivationID,
                        upgradeProduct.ActivationServer.ActivationServerUrl);

                activationProgressViewDispatcher.BeginInvoke(updateProgressDelegate,
                    LicenseManagementUtility.Properties.Resources.UpgradeSuccessful);
                OpLog.OperationsLogger.WriteLog("Activate", upgradeProduct.ActivationID, upgradeProduct.Name);
                upgradeProduct.State = LicenseState.Activated;
                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.ActivatedProduct, upgradeProduct.Name, upgradeProduct.ActivationID,
                    this.upgradeProduct.State));
            }
            catch (CreateClientException e1)
            {
                upgradeProduct.Message = LicenseManagementUtility.Properties.Resources.ActivationFailed + ": " + LicenseManagementUtility.Properties.Resources.ActivationApplicationInitFailed;
                upgradeProduct.DetailedMessage = e1.Message + Environment.NewLine +
                                                 (e1.InnerException != null ? e1.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(upgradeProduct.Message);
                result = upgradeProduct.Message;
            }
            catch (SendRequestException e2)
            {
                ErrorMessageContainer error = FlexnetUtility.Instance.GetLastError();
                upgradeProduct.Message = LicenseManagementUtility.Properties.Resources.ActivationFailed + ": " + error.ErrorMessage;
                upgradeProduct.DetailedMessage = error.DetailedErrorMessage + Environment.NewLine +
                                                 (e2.InnerException != null ? e2.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(upgradeProduct.Message);
                result = upgradeProduct.Message;
            }
            catch (Exception e)
            {
                upgradeProduct.Message =
                    LicenseManagementUtility.Properties.Resources.ActivationFailedUnkownError + ": " + e.Message;
                upgradeProduct.DetailedMessage = e.InnerException != null ? e.InnerException.Message : string.Empty;
                LMULog.LMULogger.Error(upgradeProduct.Message);
                result = upgradeProduct.Message;   
            }

            // clear selected product
            selectedStandAloneProduct = null;

            return result;
        }

        private void BorrowNetworkLicensesRun(Window borrowWindow)
        {
            if (this.licenseOperationRunning)
            {
                return;
            }

            // Looked up before validation because the latest allowed return date depends on this
            // server's MaxBorrowTime.
            NetworkServer networkServer = Utils.Utils.GetServerWithServerName(SelectedNetworkProduct.ServerName);

            // return date in the past not allowed
            if (this.ReturnDateSelected.Date < DateTime.Now.Date)
            {
                this.ReturnDateNote = LicenseManagementUtility.Properties.Resources.ReturnDateCantBeInPast;

                // A rejected date leaves the borrow dialog open showing the note, and no operation
                // is marked as running.
                return;
            }

            // return date too far not allowed
            if (this.ReturnDateSelected > DateTime.Now.AddDays(networkServer.MaxBorrowTime))
            {
                this.ReturnDateNote = LicenseManagementUtility.Properties.Resources.LatestReturnDateIs +
                                      DateTime.Now.AddDays(networkServer.MaxBorrowTime).ToShortDateString();
                return;
            }

            // allow only one license operation at time
            SetLicenseOperationRunning();

            // The dialog closes only after validation has passed.
            borrowWindow.Close();

            currentProduct = SelectedNetworkProduct;

            //show busy ui
            ShowProgressWindow(LicenseManagementUtility.Properties.Resources.ConnectingToServer);

            //run borrow process on another thread
            StartWorker(BorrowNetworkLicensesExecute);
        }

        /// <summary>
        /// Runs on the worker thread. On success it appends the utility's borrow result to "ok",
        /// marks the product Borrowed and records which server the borrow came from, so that a
        /// later return can find it.
        /// </summary>
        private string BorrowNetworkLicensesExecute()
        {
            NetworkProduct prod = SelectedNetworkProduct;
            string result = "ok";

            UpdateProgressDelegate updateProgressDelegate = new UpdateProgressDelegate(UpdateProgress);

            // show borrow form
            try
            {
                activationProgressViewDispatcher.BeginInvoke(updateProgressDelegate, LicenseManagementUtility.Properties.Resources.Borrowing);
                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.BorrowProduct, prod.Name, prod.ActivationID,
                    prod.State, returnDate.ToShortDateString()));

                string activationID = prod.ActivationID;
                NetworkServer networkServer = Utils.Utils.GetServerWithServerName(prod.ServerName);
                
                result += FlexnetUtility.Instance.BorrowNetworkProduct(activationID, returnDate, networkServer);
                OpLog.OperationsLogger.WriteLog("Borrow", prod.ActivationID, prod.Name);
                prod.State = LicenseState.Borrowed;

                // The saved pair links the activation ID to its server name.
                // ReturnNetworkLicensesExecute reads it back through GetBorrowServer.
                Settings.Instance.SaveBorrowPair(activationID, prod.ServerName);

                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.BorrowedProduct, prod.Name, prod.ActivationID,
                    prod.State, returnDate.ToShortDateString()));
            }
            catch (ReturnDateException e1)
            {
                // A rejected return date has no detailed text; only the exception message is
                // shown.
                prod.Message = LicenseManagementUtility.Properties.Resources.BorrowFailed + ": " + e1.Message;
                prod.DetailedMessage = string.Empty;
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (CreateClientException e1)
            {
                prod.Message = LicenseManagementUtility.Properties.Resources.BorrowFailed + ": " + LicenseManagementUtility.Properties.Resources.ActivationApplicationInitFailed;
                prod.DetailedMessage = e1.Message + Environment.NewLine +
                                       (e1.InnerException != null ? e1.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (SendRequestException e2)
            {
                ErrorMessageContainer error = FlexnetUtility.Instance.GetLastError();
                prod.Message = LicenseManagementUtility.Properties.Resources.BorrowFailed + ": " + error.ErrorMessage;
                prod.DetailedMessage = error.DetailedErrorMessage + Environment.NewLine +
                                       (e2.InnerException != null ? e2.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (Exception e)
            {
                prod.Message = LicenseManagementUtility.Properties.Resources.BorrowFailed + ": " + e.Message;
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }

            return result;
        }

        private void ReturnNetworkLicensesRun()
        {
            // allow only one license operation at time
            if (this.licenseOperationRunning)
            {
                return;
            }

            // There is no selection check before the running flag is set;
            // ReturnNetworkLicensesExecute returns a message when nothing is selected.
            SetLicenseOperationRunning();

            currentProduct = SelectedNetworkProduct;

            //show busy ui
            ShowProgressWindow(LicenseManagementUtility.Properties.Resources.ConnectingToServer);

            //run return process on another thread
            StartWorker(ReturnNetworkLicensesExecute);
        }

        private string ReturnNetworkLicensesExecute()
        {
            string result = "ok";

            UpdateProgressDelegate updateProgressDelegate = new UpdateProgressDelegate(UpdateProgress);

            if (this.SelectedNetworkProduct == null)
            {
                return LicenseManagementUtility.Properties.Resources.SelectProductToReturn;
            }

            NetworkProduct prod = SelectedNetworkProduct;

            // show return form
            try
            {
                activationProgressViewDispatcher.BeginInvoke(updateProgressDelegate, LicenseManagementUtility.Properties.Resources.ReturningNetworkLicense);

                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.ReturnProduct, prod.Name, prod.ActivationID,
                    prod.State));

                string activationID = prod.ActivationID;

                // First tries the server recorded when the product was borrowed.
                NetworkServer networkServer =
                    Utils.Utils.GetServerWithServerName(Settings.Instance.GetBorrowServer(false, activationID));

                bool done = false;
                if (networkServer != null)
                {
                    FlexnetUtility.Instance.FulfillmentId = prod.FulfillmentID;
                    FlexnetUtility.Instance.ReturnNetworkProduct(activationID, networkServer);
                    done = true;
                }
                else // try servers in settings if none found in trusted storage
                {
                    // Fallback when no recorded server is found: each configured server is tried
                    // in turn, errors are ignored, and the first success stops the loop. The
                    // fulfillment ID is only set on the recorded-server path.
                    foreach (NetworkServer server in Settings.Instance.NetworkServers)
                    {
                        try
                        {
                            FlexnetUtility.Instance.ReturnNetworkProduct(activationID, server);
                            done = true;
                            break;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (!done)
                {
                    // If no server accepted the return, this exception is caught by the general
                    // handler below and becomes the product's Message.
                    throw new Exception(string.Format(LicenseManagementUtility.Properties.Resources.LicenseCanBeReturnedNoReturnServer,
                        prod.Name));
                }

                OpLog.OperationsLogger.WriteLog("Return network", prod.ActivationID, prod.Name);
                // A returned borrow becomes Borrowable again, its return date is reset to
                // DateTime.MinValue and its server record is removed.
                prod.State = LicenseState.Borrowable;
                prod.ReturnDate = DateTime.MinValue;

                Settings.Instance.RemoveBorrowPair(false, activationID);

                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.ReturnedProduct, prod.Name, prod.ActivationID,
                    prod.State));
            }
            catch (CreateActReturnException e1)
            {
                prod.Message = LicenseManagementUtility.Properties.Resources.ReturnFailed + ": " + LicenseManagementUtility.Properties.Resources.ReturnApplicationInitFailed;
                prod.DetailedMessage = e1.Message + Environment.NewLine +
                                       (e1.InnerException != null ? e1.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (ActivationReturnException e2)
            {
                ErrorMessageContainer error = FlexnetUtility.Instance.GetLastError();
                prod.Message = LicenseManagementUtility.Properties.Resources.ReturnFailed + ": " + e2.Message;
                prod.DetailedMessage = error.ErrorMessage + Environment.NewLine + error.DetailedErrorMessage
                                       + Environment.NewLine + (e2.InnerException != null ? e2.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (SendActReturnException e3)
            {
                ErrorMessageContainer error = FlexnetUtility.Instance.GetLastError();

                prod.Message = LicenseManagementUtility.Properties.Resources.ReturnFailed + ": " + error.ErrorMessage;
                prod.DetailedMessage = error.DetailedErrorMessage + Environment.NewLine +
                                       (e3.InnerException != null ? e3.InnerException.Message : string.Empty);
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }
            catch (Exception e)
            {
                prod.Message = LicenseManagementUtility.Properties.Resources.ReturnFailed + ": " + e.Message;
                LMULog.LMULogger.Error(prod.Message);
                result = prod.Message;
            }

            return result;
        }

        private void ShowManualActivationViewExecute()
        {
            // The null assignment switches EnableManualOperation on through the setter, so the
            // field is then reset to false directly to start with no ID chosen.
            SelectedActivationID = null;
            this.enableManualOperation = false;
            ManualActivationView view = new ManualActivationView();
            view.Owner = licenseManagementView;
            view.DataContext = this;
            view.ShowDialog();
        }

        private void ShowManualReturnViewExecute()
        {
            SelectedActivationID = null;
            this.enableManualOperation = false;

            var view = new ManualReturnView();
            view.Owner = licenseManagementView;
            view.DataContext = this;
            view.ShowDialog();
        }

        /// <summary>
        /// Writes an activation request file for the selected ID, then opens a mail popup with the
        /// file attached. The dialog closes only when SendEmail returns true. The lists are rebuilt
        /// afterwards whether generation succeeded or failed.
        /// </summary>
        private void GenerateActivationRequestExecute(Window window)
        {
            if (string.IsNullOrEmpty(this.SelectedActivationID))
            {
                this.ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.SelectActivationID, LicenseManagementUtility.Properties.Resources.NothingSelected, window, true);
                return;
            }

            // A null or empty result means the save dialog was cancelled, and nothing is written.
            string filename = this.GetReqFilename("ActivationRequest.xml");
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            StreamWriter output = null;
            try
            {
                // The file is opened before the request is generated and written as ASCII text.
                output = new StreamWriter(filename, false, Encoding.ASCII);
                var req = FlexnetUtility.Instance.GenerateActivationRequest(SelectedActivationID);
                OpLog.OperationsLogger.WriteLog("Generate manual activate", SelectedActivationID, string.Empty);
                output.Write(req);
                // Closed here, so that the mail attaches the whole request.
                output.Close();

                // if sendEmail or not, assume that req file creation was succesful
                if (this.SendEmail("licensing@vendor.example", "Activation request", string.Empty, filename))
                {
                    // A SendEmail result of false leaves the dialog open even though the request
                    // file was already written.
                    window.Close();
                }
            }
            catch (Exception e)
            {
                // Single expects exactly one stand-alone product with the selected ID; the error
                // is then shown against that product.
                var product =
                    StandAloneProducts.Single(
                        p => p.ActivationID.Equals(SelectedActivationID));

                product.Message = LicenseManagementUtility.Properties.Resources.GeneratingManualActivationRequestFailed;
                product.DetailedMessage = e.Message;
                this.ShowLicenseOperationErrorWindow(product);
            }
            finally
            {
                if (output != null)
                {
                    // The second Close after the one in try has no further effect, because closing
                    // a writer more than once is allowed.
                    output.Close();
                }
            }

            this.InitProductLists(true);
            NotifyPropertyChanged("StandAloneProducts");
        }

        /// <summary>
        /// Reads a response file chosen by the user and hands its whole text to the utility, then
        /// rebuilds the lists. Any failure shows the exception message in an error window.
        /// </summary>
        private void ProcessActivationResponseExecute()
        {
            string filename = this.GetRespFilename();
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            StreamReader input = null;
            try
            {
                input = new StreamReader(filename, Encoding.ASCII);
                var resp = input.ReadToEnd();
                input.Close();
                FlexnetUtility.Instance.ProcessActivationResponse(resp);
                OpLog.OperationsLogger.WriteLog("Process manual activate", string.Empty, string.Empty);
            }
            catch (Exception e)
            {
                this.ShowLMUErrorWindow(e.Message, LicenseManagementUtility.Properties.Resources.ProcessingManualActivationRequestFailed, licenseManagementView, true);
            }
            finally
            {
                if (input != null)
                {
                    input.Close();
                }
            }

            this.InitProductLists(true);
            NotifyPropertyChanged("StandAloneProducts");
        }

        /// <summary>
        /// Same flow as the activation request, except that the request is generated before the
        /// file is opened, so a failure while generating creates no file.
        /// </summary>
        private void GenerateReturnRequestExecute(Window window)
        {
            if (string.IsNullOrEmpty(SelectedActivationID))
            {
                ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.SelectActivationID, LicenseManagementUtility.Properties.Resources.NothingSelected, window, true);
                return;
            }

            string filename = GetReqFilename("ReturnRequest.xml");
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            StreamWriter output = null;
            try
            {
                var req = FlexnetUtility.Instance.GenerateReturnRequest(SelectedActivationID);
                OpLog.OperationsLogger.WriteLog("Generate manual return", SelectedActivationID, string.Empty);
                output = new StreamWriter(filename, false, Encoding.ASCII);
                output.Write(req);
                // Closed here, so that the mail attaches the whole request.
                output.Close();

                // if sendEmail or not, assume that req file creation was succesful
                if (this.SendEmail("licensing@vendor.example", "Return request", string.Empty, filename))
                {
                    window.Close();
                }
            }
            catch (Exception e)
            {
                var product =
                    StandAloneProducts.Single(
                        p => p.ActivationID.Equals(SelectedActivationID));

                product.Message = LicenseManagementUtility.Properties.Resources.GeneratingManualReturnRequestFailed;
                product.DetailedMessage = e.Message;
                this.ShowLicenseOperationErrorWindow(product);
            }
            finally
            {
                if (output != null)
                {
                    output.Close();
                }
            }

            this.InitProductLists(true);
            NotifyPropertyChanged("StandAloneProducts");
        }

        /// <summary>
        /// Same flow as processing an activation response. The reader is closed only in finally.
        /// </summary>
        private void ProcessReturnResponseExecute()
        {
            string filename = this.GetRespFilename();
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            StreamReader input = null;
            try
            {
                input = new StreamReader(filename, Encoding.ASCII);
                var resp = input.ReadToEnd();
                FlexnetUtility.Instance.ProcessReturnResponse(resp);
                OpLog.OperationsLogger.WriteLog("Process manual return", string.Empty, string.Empty);
            }
            catch (Exception e)
            {
                ShowLMUErrorWindow(e.Message, LicenseManagementUtility.Properties.Resources.ProcessingManualReturnRequestFailed, licenseManagementView, true);
            }
            finally
            {
                if (input != null)
                {
                    input.Close();
                }
            }

            this.InitProductLists(true);
            NotifyPropertyChanged("StandAloneProducts");
        }

        /// <summary>
        /// Open dialog filtered to XML response files.
        /// </summary>
        private string GetRespFilename()
        {
            return GetOpenFilename(LicenseManagementUtility.Properties.Resources.LicenseResponseFiles, "*.xml");
        }

        private string GetOpenFilename(string desc, string glob)
        {
            var dlg = new OpenFileDialog();
            return this.GetFilename(dlg, desc, glob);
        }

        /// <summary>
        /// Save dialog that suggests defaultName and filters to XML request files.
        /// </summary>
        private string GetReqFilename(String defaultName)
        {
            return GetSaveFilename(defaultName, LicenseManagementUtility.Properties.Resources.LicenseRequestFiles, "*.xml");
        }

        private string GetSaveFilename(string defaultName, string desc, string glob)
        {
            var dlg = new SaveFileDialog();
            dlg.FileName = defaultName;
            return this.GetFilename(dlg, desc, glob);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or closed (ShowDialog returns false or null),
        /// otherwise the chosen path.
        /// </summary>
        private string GetFilename(FileDialog fd, string desc, string glob)
        {
            fd.Filter = GetFilter(desc, glob);
            bool? result = fd.ShowDialog();
            if (result != true)
            {
                return null;
            }

            return fd.FileName;
        }

        /// <summary>
        /// Builds a two-entry filter. Example: desc "Reports" and glob "*.txt" give "Reports
        /// (*.txt)|*.txt|All Files (*.*)|*.*".
        /// </summary>
        private string GetFilter(string desc, string glob)
        {
            return desc + " (" + glob + ")|" + glob + "|All Files (*.*)|*.*";
        }

        private bool SendEmail(string to, string subject, string body,
            string attachmentPath)
        {
            // An empty recipient throws instead of returning false. EmailReportExecute and
            // SendErrorToSupportExecute catch this; the request generators handle it in their own
            // catch blocks.
            if (string.IsNullOrEmpty(to))
            {
                throw new Exception(LicenseManagementUtility.Properties.Resources.NoEmailRecipient);
            }

            var mapi = new Mapi();
            mapi.AddRecipientTo(to);
            // Attachment is optional; the report e-mails pass null and put the text in the body
            // instead.
            if (!string.IsNullOrEmpty(attachmentPath))
            {
                mapi.AddAttachment(attachmentPath);
            }

            var result = mapi.SendMailPopup(subject, body);
            // A popup result of 0 or 1 counts as sent; anything above 1 returns false.
            if (result > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes either removeProduct, when set by the upgrade path, or the current selection,
        /// from the list. It then persists the stand-alone servers and rebuilds all lists.
        /// </summary>
        private void RemoveProductsExecute()
        {
            if (removeProduct == null && selectedStandAloneProduct == null)
            {
                ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.SelectProductToRemove, null, licenseManagementView, true);
                return;
            }

            StandAloneProduct selectedItem;

            if (removeProduct != null)
            {
                selectedItem = removeProduct;
            }
            else
            {
                selectedItem = selectedStandAloneProduct;
            }

            // Activated and Borrowed products must be returned first, so they are not removed.
            if (selectedItem.State == LicenseState.Activated || selectedItem.State == LicenseState.Borrowed)
            {
                ShowLMUErrorWindow(string.Format(LicenseManagementUtility.Properties.Resources.LicenseActivatedReturn, selectedItem.Name,
                        selectedItem.ActivationID),
                    null, licenseManagementView, true);
                return;
            }

            try
            {
                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.RemoveProduct, selectedItem.Name, selectedItem.ActivationID,
                    selectedItem.State));
                // First throws when the ID is no longer in the list. The catch then shows the
                // error, and removeProduct stays set because it is only cleared on success.
                StandAloneProducts.Remove(
                    StandAloneProducts.First(
                        p => p.ActivationID.Equals(selectedItem.ActivationID)));
                removeProduct = null;
                LMULog.LMULogger.Info(string.Format(LicenseManagementUtility.Properties.Resources.RemovedProduct, selectedItem.Name, selectedItem.ActivationID,
                    selectedItem.State));
            }
            catch (Exception e)
            {
                selectedItem.Message = LicenseManagementUtility.Properties.Resources.RemoveFailed + ": " + e.Message;
                LMULog.LMULogger.Error(selectedItem.Message);
                ShowLicenseOperationErrorWindow(selectedItem);
            }

            // Runs even after a failed removal, so the stored servers and the lists always match
            // the current collection.
            Utils.Utils.StoreStandAloneServers(StandAloneProducts);
            InitProductLists(true);
            NotifyPropertyChanged("StandAloneProducts");
        }

        /// <summary>
        /// Reads every license in trusted storage, including ones not shown, into local collections
        /// that shadow the fields. Network licenses more than one day past their return date are
        /// returned to the first configured server that accepts them. Stand-alone licenses that are
        /// not permanent and more than one day past expiry are repaired. Each license is handled
        /// independently, with failures only logged.
        /// </summary>
        private void CleanExpiredLicensesExecute()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            EnableCleanButton = false;
            var standAloneProducts = new ObservableCollection<StandAloneProduct>();
            var networkProducts = new ObservableCollection<NetworkProduct>();

            FlexnetUtility.Instance.TrustedStorageContents(standAloneProducts, networkProducts,
                null, getAll: true);

            // for all network licenses
            foreach (NetworkProduct np in networkProducts)
            {
                try
                {
                    // expired more than one day ago
                    if (np.ReturnDate < DateTime.Now.AddDays(-1))
                    {
                        LMULog.LMULogger.Info(string.Format("Clean Expired License {0} / {1}. state {2}", np.ActivationID, np.Name, np.State));

                        // try one by one servers stored in settings
                        foreach (NetworkServer server in Settings.Instance.NetworkServers)
                        {
                            try
                            {
                                FlexnetUtility.Instance.ReturnNetworkProduct(np.ActivationID, server);
                                break;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LMULog.LMULogger.Warn($"Clean Expired Licenses failed in {np.ActivationID} / {np.Name}. Reason: {e.Message}");
                }
            }
            
            // for all stand alone licenses
            foreach (StandAloneProduct sa in standAloneProducts)
            {
                try
                {
                    // expired more than one day ago and not permanent
                    if (sa.ExpirationDate < DateTime.Now.AddDays(-1) && !sa.IsPermanent)
                    {
                        LMULog.LMULogger.Info(string.Format("Clean Expired License {0} / {1}. state {2}", sa.ActivationID, sa.Name, sa.State));
                        FlexnetUtility.Instance.Repair(sa.ActivationID, sa.ActivationServer.ActivationServerUrl);
                    }
                }
                catch (Exception e)
                {
                    LMULog.LMULogger.Warn($"Clean Expired Licenses failed in {sa.ActivationID} / {sa.Name}. Reason: {e.Message}");
                }
            }
            
            // The wait cursor set at the start is restored by InitProductLists.
            InitProductLists(true);
            NotifyPropertyChanged("NetworkProducts");
            NotifyPropertyChanged("StandAloneProducts");

            CleanNote = LicenseManagementUtility.Properties.Resources.CleaningDone;
        }

        /// <summary>
        /// Reads every license in trusted storage and handles the broken or disabled ones. For
        /// each, it repairs the license, then re-activates it if it is permanent or not yet
        /// expired. The repair and the activation are tried separately, so a failed repair is
        /// logged and the activation is still attempted.
        /// </summary>
        private void RepairDisabledLicensesExecute()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            EnableRepairButton = false;
            var standAloneProducts = new ObservableCollection<StandAloneProduct>();
            var networkProducts = new ObservableCollection<NetworkProduct>();

            FlexnetUtility.Instance.TrustedStorageContents(standAloneProducts, networkProducts,
                null, getAll: true);

            // find all disabled licenses
            foreach (StandAloneProduct disabledProd in standAloneProducts)
            {
                if (disabledProd.IsBroken || disabledProd.State == LicenseState.Disabled)
                {
                    // if an active product found with same activation id, skip repair
                    if (this.standAloneProducts.FirstOrDefault(p => p.ActivationID.Equals(disabledProd.ActivationID) && p.IsActivated) == null)
                    {
                        try
                        {
                            LMULog.LMULogger.Info(string.Format("Repair Disabled License {0} / {1}. state {2}", disabledProd.ActivationID, disabledProd.Name,
                                disabledProd.State));
                            FlexnetUtility.Instance.Repair(disabledProd.ActivationID, disabledProd.ActivationServer.ActivationServerUrl);
                        }
                        catch (Exception e)
                        {
                            LMULog.LMULogger.Warn($"Repair Disabled Licenses failed in {disabledProd.ActivationID} / {disabledProd.Name}. Reason: {e.Message}");
                        }

                        try
                        {
                            // if not expired, try re-activate product (new ID)
                            if (disabledProd.ExpirationDate >= DateTime.Now || disabledProd.IsPermanent)
                            {
                                LMULog.LMULogger.Info(string.Format("Activate Disabled License {0} / {1} from state {2}",disabledProd.Name, disabledProd.ActivationID,
                                    disabledProd.State));
                                FlexnetUtility.Instance.ActivateProduct(disabledProd.ActivationID,
                                    disabledProd.ActivationServer.ActivationServerUrl);
                            }
                        }
                        catch (Exception e)
                        {
                            LMULog.LMULogger.Warn($"Activate Disabled Licenses failed in {disabledProd.ActivationID} / {disabledProd.Name}. Reason: {e.Message}");
                        }
                    }
                }
            }

            InitProductLists(true);
            NotifyPropertyChanged("NetworkProducts");
            NotifyPropertyChanged("StandAloneProducts");
            RepairNote = LicenseManagementUtility.Properties.Resources.RepairDone;
        }

        private void ShowDetailsExecute()
        {
            Product product;

            // A stand-alone selection takes priority over a network selection.
            if (this.SelectedStandAloneProduct != null)
            {
                product = this.SelectedStandAloneProduct;
            }
            else if (this.SelectedNetworkProduct != null)
            {
                product = this.SelectedNetworkProduct;
            }
            else
            {
                this.ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.SelectProduct, null, licenseManagementView, true);
                return;
            }

            var window = ViewUtils.PopulateDetailsView(product, licenseManagementView);

            // The details window is closed explicitly after its modal dialog returns.
            window.ShowDialog();
            window.Close();
        }

        private void ShowSettingsExecute()
        {
            SettingsView sw = new SettingsView();
            sw.Owner = licenseManagementView;
            bool? result = sw.ShowDialog();

            // settings saved and applied. update UI
            if (result != null && result == true)
            {
                // Here network licenses can be switched off as well as on, unlike in
                // InitProductLists.
                EnableNetworkLicenses = Settings.Instance.UseNetworkLicenses;
                licenseManagementView.networkLicensesOffLabel.Visibility = this.EnableNetworkLicenses ? Visibility.Hidden : Visibility.Visible;
                NotifyPropertyChanged("UseActivationServer");
                licenseManagementView.noActivationServerLabel.Visibility = this.UseActivationServer ? Visibility.Hidden : Visibility.Visible;
                // re-read servers
                Utils.Utils.ReadFNOServers();
                InitProductLists(false);
                NotifyPropertyChanged("NetworkProducts");
                NotifyPropertyChanged("StandAloneProducts");
            }
        }

        private void ShowActivationIDViewExecute()
        {
            NewActivationID = String.Empty;
            var view = new AddActivationIDView();
            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            view.Owner = this.licenseManagementView;
            view.DataContext = this;
            view.ShowDialog();
        }

        private void ShowBorrowViewExecute()
        {
            if (SelectedNetworkProduct == null)
            {
                ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.SelectProductToBorrow, null, licenseManagementView, true);
                return;
            }

            // clear error and date
            BorrowActionEnabled = false;
            returnDateNote = string.Empty;
            this.returnDate = DefaultReturnDate;

            var view = new BorrowView();
            view.Owner = licenseManagementView;
            view.DataContext = this;
            view.ShowDialog();
        }

        private void ShowLicenseRepairToolsViewExecute()
        {
            // Resets the notes and re-enables both tool buttons through the fields, before the
            // view binds, so each opening starts fresh.
            cleanNote = string.Empty;
            repairNote = string.Empty;
            enableCleanButton = true;
            enableRepairButton = true;
            
            var view = new LicenseRepairToolsView();
            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            view.Owner = licenseManagementView;
            view.DataContext = this;
            view.ShowDialog();
        }

        private void ShowProgressWindow(string message)
        {
            // The owner is only assigned while the main window is visible, because WPF rejects an
            // owner window that has not been shown.
            if (licenseManagementView.IsVisible)
            {
                activationProgressView.Owner = licenseManagementView;
            }

            activationProgressView.Show();
            activationProgressView.ProgressLabel = message;
        }

        /// <summary>
        /// Invoked through the progress view's Dispatcher, so it runs on that view's thread.
        /// </summary>
        private void UpdateProgress(string statusText)
        {
            this.activationProgressView.ProgressLabel = statusText;
        }

        private void CancelProcess(Object sender, EventArgs e)
        {
            // Requests cancellation of the background worker.
            activationWorker.CancelAsync();
        }

        /// <summary>
        /// Vetoes main window closing through the event's Cancel flag.
        /// </summary>
        private void MainWindow_Closing(Object sender, CancelEventArgs e)
        {
            if (licenseOperationRunning)
            {
                e.Cancel = true; // don't allow to close window when a license operation is running
            }
        }

        /// <summary>
        /// Stores the product for SendErrorToSupportExecute, copies its name and messages into the
        /// dialog properties and shows the dialog modally. An empty Message or DetailedMessage
        /// leaves the earlier text in place, and a null product shows "-" as the license name.
        /// </summary>
        private void ShowLicenseOperationErrorWindow(Product product)
        {
            var errorView = new LicenseOperationErrorDialogView();
            errorView.DataContext = this;
            if (licenseManagementView.Visibility == Visibility.Visible)
            {
                errorView.Owner = licenseManagementView;
            }

            if (product != null)
            {
                productWithErrors = product;
                CurrentLicenseInActivation = product.Name;
                if (!string.IsNullOrEmpty(product.Message))
                {
                    CurrentErrorMessage = product.Message.Trim();
                }
                if (!String.IsNullOrEmpty(product.DetailedMessage))
                {
                    CurrentDetailedErrorMessage = product.DetailedMessage.Trim();
                }
            }
            else
            {
                CurrentLicenseInActivation = "-";
            }
            
            errorView.ShowDialog();
        }
        
        /// <summary>
        /// Writes MakeErrorReport's text to a file the user picks. Cancelling the dialog writes
        /// nothing, and a write failure shows the error text.
        /// </summary>
        public void SaveReportExecute()
        {
            var filename = this.GetSaveFilename("TechnicalReport.txt", LicenseManagementUtility.Properties.Resources.ReportFiles, "*.txt");
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            var saveError = string.Empty;
            if (!this.SaveToFile(filename, this.MakeErrorReport(), ref saveError))
            {
                ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.CantMakeErrorReport + Environment.NewLine + saveError, LicenseManagementUtility.Properties.Resources.CantMakeErrorReport, licenseManagementView, true);
                return;
            }
        }

        public void EmailReportExecute()
        {
            // The report is saved to the temp folder as TechnicalReport_ followed by the current
            // date in yyyy-MM-dd format, then sent as the mail body with no attachment. The mail
            // is not attempted when saving fails.
            string tempPath = System.IO.Path.GetTempPath();
            string filename = "TechnicalReport_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
            string report = this.MakeErrorReport();
            var saveError = string.Empty;
            if (!this.SaveToFile(tempPath + filename.Replace(':', '_'), report, ref saveError))
            {
                this.ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.CantEmailErrorReport + Environment.NewLine + saveError, LicenseManagementUtility.Properties.Resources.CantEmailErrorReport, licenseManagementView, true);
                return;
            }

            try
            {
                this.SendEmail("licensing@vendor.example", "Error report", report, null);
            }
            catch (Exception e)
            {
                this.ShowLMUErrorWindow(e.Message, LicenseManagementUtility.Properties.Resources.CantSendReportEmail, licenseManagementView, true);
            }
        }

        /// <summary>
        /// Builds a report from the last failed product: a license line with name and activation
        /// ID, the product's Messages, then the general report. It saves the report to the temp
        /// folder and mails it as the body. The dialog closes after a failed mail too, but stays
        /// open when saving fails.
        /// </summary>
        public void SendErrorToSupportExecute(Window window)
        {
            string tempPath = System.IO.Path.GetTempPath();
            string filename = "ErrorReport_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";

            if (productWithErrors == null)
            {
                LMULog.LMULogger.Error("SendErrorToSupportExecute called but none product has errors");
                return;
            }

            string report = "License: " + this.productWithErrors.Name + " " + this.productWithErrors.ActivationID + Environment.NewLine;
            report += productWithErrors.Messages;
            report += this.MakeErrorReport();

            var saveError = string.Empty;
            if (!this.SaveToFile(tempPath + filename.Replace(':', '_'), report, ref saveError))
            {
                this.ShowLMUErrorWindow(LicenseManagementUtility.Properties.Resources.CantEmailErrorReport + Environment.NewLine + saveError, LicenseManagementUtility.Properties.Resources.CantEmailErrorReport, licenseManagementView, true);
                return;
            }

            try
            {
                this.SendEmail("licensing@vendor.example", "Error report", report, null);
            }
            catch (Exception e)
            {
                this.ShowLMUErrorWindow(e.Message, LicenseManagementUtility.Properties.Resources.CantSendReportEmail, licenseManagementView, true);
            }

            window.Close();
        }

        /// <summary>
        /// Overwrites fileName with ASCII text. It returns false and puts the exception message in
        /// error when opening or writing fails, and closes the writer in either case.
        /// </summary>
        private bool SaveToFile(string fileName, string content, ref string error)
        {
            StreamWriter output = null;
            try
            {
                output = new StreamWriter(fileName, false, Encoding.ASCII);
                output.Write(content);
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
            finally
            {
                if (output != null)
                {
                    output.Close();
                }
            }

            return true;
        }
    }
}
