/*
 * Edits a JSON parameter file through a WPF window that shows parameters as a tree built from
 * their dotted names. Loading replaces the master list `_parameters` through the
 * `ParametersManager` (aliased `Parameters`). A filter radio button copies a subset into
 * `_displayedParameters`, and the tree and the counter are rebuilt from that subset. Add, update,
 * delete and merge change `_parameters` first and then patch or rebuild the tree.
 * `ButtonSave.IsEnabled` doubles as the unsaved-changes flag that the load and close prompts
 * check. Filters do nothing until a file has been loaded or merged, because that is when
 * `_fileInfo` is set.
 */
using System.Diagnostics.CodeAnalysis; 

namespace ParametersTool
{
    using CommonData.EnumTypes;
    using GalvoTro.WPF.Core.Controls.BorderlessWindow;
    using Parameters;
    using Parameters.Interface;
    using Parameters.Manager;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.Json;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using MaterialDesignThemes.Wpf;
    using Directory = System.IO.Directory;
    using Parameters = Parameters.ParametersManager;
    using static CommonData.Managers.EnvironmentHelpers.EnvironmentManager;
    using static CommonData.Machine.CompilerInfo;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BorderlessWindow, INotifyPropertyChanged {
#pragma warning disable 8618 // not null
#pragma warning disable CS8618 // Non-nullable variable must contain a non-null value when exiting constructor. Consider declaring as nullable.

        #region NotifyPropertyChange

        /// <summary>
        /// Holds " - " plus the loaded path. `UpdateCounter` appends it to the counter text, so the
        /// file name shows next to the parameter count.
        /// </summary>
        private string _title;
        /// <summary>
        /// The three merge counters are reset at the start of every `MergeParameters` run. The
        /// merge handlers read them afterwards to decide whether to refresh the view and what to
        /// report.
        /// </summary>
        private int _deleted = 0;
        private int _updated = 0;
        private int _added = 0;
        /// <summary>
        /// Dotted prefix ending in ".", taken from the last tree selection. It pre-fills the name
        /// of a new parameter, and stays null (so the name is "") until something is selected.
        /// </summary>
        private string _parameterReference;
        /// <summary>
        /// Last file loaded or merged. Merging also overwrites it, so the save dialog then proposes
        /// the merged file's path. While it is null, `RadioButton_Checked` ignores filter changes.
        /// </summary>
        private FileInfo _fileInfo;
        private bool _isDebugModeEnable;
        /// <summary>
        /// The entry assembly's file version, read once in the constructor and written into
        /// "Instrument.SoftwareVersion" by `AddSoftwareVersionParameter`.
        /// </summary>
        private string _version;

        public event PropertyChangedEventHandler PropertyChanged;

        public string TitleApplication {
            get {
                return _title;
            }
            set {
                _title = value;
                Notify(nameof(TitleApplication));
            }
        }

        public bool IsDebugModeEnable {
            get {
                return _isDebugModeEnable;
            }
            set {
                _isDebugModeEnable = value;
                Notify(nameof(IsDebugModeEnable));
            }
        }

        private void Notify(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion NotifyPropertyChange

        /// <summary>
        /// Master list of every parameter in the current file. It is sorted after load, merge and
        /// version update, and again before saving.
        /// </summary>
        private List<IParameter> _parameters = new List<IParameter>();
        /// <summary>
        /// Filtered copy of `_parameters` for the active radio button. The tree, the counter and
        /// Expand/Collapse all work from this list, while add and delete keep it in step with the
        /// master list.
        /// </summary>
        private List<IParameter> _displayedParameters = new List<IParameter>();
        /// <summary>
        /// Parameters read from the file being merged. `MergeParameters` moves these same objects
        /// into `_parameters` when it adds or replaces entries.
        /// </summary>
        private List<IParameter> _newParameters = new List<IParameter>();

        /// <summary>
        /// Debug mode is set before `InitializeComponent` so bindings see its value when the window
        /// is built. Tablet support is disabled last, once the window exists.
        /// </summary>
        public MainWindow() {
            IsDebugModeEnable = Debug;
            InitializeComponent();
            DataContext = this;
            // Throws `InvalidOperationException` when there is no entry assembly. If the assembly
            // has no file-version attribute, `info` is null and reading `Version` throws.
            var info = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly() ?? throw new InvalidOperationException(), typeof(AssemblyFileVersionAttribute))!;
            _version = info.Version;
            DisableWPFTabletSupport();
        }

        /// <summary>
        /// Replaces the master list with the file's contents and clears the search box and search
        /// result text. It does not rebuild the tree, so callers must refresh the view afterwards.
        /// </summary>
        public void LoadParametersFile(string fileName) {
            _fileInfo = new FileInfo(fileName);
            TitleApplication = " - " + fileName;
            Parameters parameters = new Parameters();
            parameters.Load(_fileInfo);
            _parameters.Clear();
            // The list comes from the manager with `string.Empty` as its argument and then
            // replaces the field, so earlier filter copies no longer share items with it.
            _parameters = parameters.GetParametersList(string.Empty);
            _parameters.Sort();
            TextBoxSearch.Text = string.Empty;
            TextBlockSearch.Text = string.Empty;
            // The corruption check runs after `_parameters` has already been replaced. A corrupted
            // file therefore stays loaded, and the caller chooses whether to go on, as the
            // Proto_Beta1+ handler does by catching this error code.
            if(parameters.AreLoadedParametersCorrupted()) {
                throw new CommonException.ManagedException(CommonException.Data.ErrorCodes.LoadedCorruptedParameters, "Instrument parameters are corrupted");
            }
        }

        /// <summary>
        /// Reads a second file into `_newParameters` and folds it into `_parameters` according to
        /// the three flags. Only the merge counters report what changed; the tree is not refreshed
        /// here.
        /// </summary>
        public void MergeParametersFile(string fileName, bool delete = true, bool add = true, bool update = true) {
            // Overwriting `_fileInfo` here makes the save dialog default to the merged file rather
            // than the one first loaded.
            _fileInfo = new FileInfo(fileName);
            Parameters parameters = new Parameters();
            parameters.Load(_fileInfo);
            _newParameters.Clear();
            _newParameters = parameters.GetParametersList(string.Empty);
            MergeParameters(delete, add, update);
        }

        public void SaveParametersFile(string fileName) {
            Parameters parameters = new Parameters();
            byte[] jsonBytes = parameters.GetSerializedParameters(_parameters);
            File.WriteAllBytes(fileName, jsonBytes);
        }

        /// <summary>
        /// Writes the current list as a `JsonParametersStruct` holding only the parameter array,
        /// using `System.Text.Json` directly instead of the manager's serializer.
        /// </summary>
        public void SaveParameterFileNoHashKey(string fileName)
        {
            Parameters parameters = new Parameters();
            List<Parameter> paramList = new List<Parameter>();
            foreach (IParameter p in _parameters) { 
                // The cast requires every item to be a concrete `Parameter`; any other
                // `IParameter` implementation throws `InvalidCastException` here.
                paramList.Add((Parameter)p);
            }
            // Same shape and serializer settings as the manager's keyed file, { "Parameters": [...], "Key": ... },
            // with the key left empty, so the file loads back flagged as corrupted.
            byte[] jsonBytes = JsonSerializer.SerializeToUtf8Bytes(new JsonParametersStruct { Parameters = paramList }, new JsonSerializerOptions {WriteIndented = true});
            File.WriteAllBytes(fileName, jsonBytes);
        }

        /// <summary>
        /// Ensures a constant "Instrument.SoftwareVersion" entry carries `_version`: it updates the
        /// value when the name exists, otherwise it appends a new entry, then re-sorts.
        /// </summary>
        public void AddSoftwareVersionParameter() {
            int id = _parameters.FindIndex(e => e.Name == "Instrument.SoftwareVersion");
            if (id < 0) {
                var newParameter = new Parameter() {
                    Name = "Instrument.SoftwareVersion",
                    Kind = ParameterKind.Constant,
                    Unit = Unit.None,
                    Value = _version
                };
                _parameters.Add(newParameter);
            } else {
                _parameters[id].Value = _version;
            }
            _parameters.Sort();
        }
        #region MainWindow Button Callbacks

        /// <summary>
        /// When Save is enabled (unsaved edits exist), the user must confirm before the current
        /// list is replaced.
        /// </summary>
        private void ButtonLoad_Click(object sender, RoutedEventArgs e) { 
            bool doLoad = true;
            if (ButtonSave.IsEnabled) {
                doLoad = MessageBox.Show("Load parameters file without saving actual file?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
            }
            if (doLoad) {
                var openFileDialog = new OpenFileDialog() {Filter = "Json files (*.json)|*.json"};
                bool? result = openFileDialog.ShowDialog();
                if (result is not true) {
                    return;
                }
                // After the load attempt, the filter and expand/collapse buttons are enabled and
                // Save is disabled, since a freshly loaded file has nothing to save.
                Invoker.HandleToMessageBox(() => LoadParametersFile(openFileDialog.FileName));
                ButtonSave!.IsEnabled = false;
                ButtonFilter!.IsEnabled = true;
                ButtonExpand!.IsEnabled = true;
                ButtonCollapse!.IsEnabled = true;
                // A loaded file is first shown with the adjustable-only filter.
                ShowParametersDefaultView();
            }
        }

        /// <summary>
        /// Reset the view with the same state as after loading a file through memory
        /// </summary>
        private void ShowParametersDefaultView() {
            // reset displayed params
            _displayedParameters.Clear();
            // Rebuilds `_displayedParameters` and the tree directly, then checks `rdBtn2` so the
            // radio buttons match the adjustable-only view just built.
            RadioButton_AdjustableOnly();
            rdBtn2.IsChecked = true;
        }


        /// <summary>
        /// Runs a full merge with delete, add and update all enabled.
        /// </summary>
        private void ButtonMerge_Click(object sender, RoutedEventArgs e) {
            var openFileDialog = new OpenFileDialog() {Filter = "Json files (*.json)|*.json"};
            bool? result = openFileDialog.ShowDialog();
            if (result is not true) {
                return;
            }
            Invoker.HandleToMessageBox(() => MergeParametersFile(openFileDialog.FileName, true, true, true));
            // With zero changes counted, nothing is refreshed, no message appears and Save keeps
            // its state. With any change, the view resets to adjustable-only and Save is enabled.
            if ((_deleted + _updated + _added) > 0) {
                ShowParametersDefaultView();
                TextBoxSearch.Text = string.Empty;
                TextBlockSearch.Text = string.Empty;
                ButtonSave!.IsEnabled = true;
                MessageBox.Show($"Merge parameters done.\n{_deleted} deleted\n{_updated} updated\n{_added} added");
            }
        }


        /// <summary>
        /// Sorts before the dialog opens so the written order is the sorted order. The dialog
        /// starts in the statically imported parameter folder and proposes the last loaded or
        /// merged path, or "Parameters" when none exists.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e) {
            _parameters.Sort();
            var saveFileDialog = new SaveFileDialog() {
                Filter = "Json files (*.json)|*.json",
                InitialDirectory = QX700InstrumentControllerParameterFolder.FullName,
                FileName = _fileInfo?.FullName ?? "Parameters"
            };
            bool? result = saveFileDialog.ShowDialog();
            if (result is not true) {
                return;
            }
            Invoker.HandleToMessageBox(() => SaveParametersFile(saveFileDialog.FileName));
            ButtonSave!.IsEnabled = false;
        }

        /// <summary>
        /// A null `ParameterItem` tells `AddOrUpdateParameter` to work in add mode. The name is
        /// pre-filled with the selected branch path, e.g. "Instrument.Primary.".
        /// </summary>
        private void ButtonAdd_Click(object sender, RoutedEventArgs e) {
            Parameter newParameter = new Parameter() {
                Name = _parameterReference ?? ""
            };
            AddOrUpdateParameter(null!, newParameter);
        }

        /// <summary>
        /// Only parameter leaves can be updated. The full name is rebuilt as `Reference + "." +
        /// Name` to find the master entry, and `First` throws if no entry has that name.
        /// </summary>
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e) {
            object selectedItem = ParametersTree.SelectedItem;
            if (selectedItem is ParameterItem parameterItem) {
                IParameter currentParameter = _parameters.First(p => p.Name == parameterItem.Reference + "." + parameterItem.Name);
                AddOrUpdateParameter(parameterItem, currentParameter);
            }
        }

        /// <summary>
        /// Handles two selection kinds: a single parameter leaf, or a whole branch together with
        /// every parameter beneath it.
        /// </summary>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e) {
            object selectedItem = ParametersTree.SelectedItem;
            if (selectedItem is ParameterItem parameterItem) {
                MessageBoxResult result = MessageBox.Show($"Are you sure you want to delete \"{parameterItem.Reference}.{parameterItem.Name}\"?", "Delete parameter", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) {
                    return;
                }
                var element = _parameters.First(p => p.Name == parameterItem.Reference + "." + parameterItem.Name);
                _parameters.Remove(element);
                _displayedParameters.Remove(element);
                // Remove in treeview
                TreeViewItem parent = parameterItem.InTreeViewItem!;
                parent.Items.Remove(parameterItem);
                parent.Items.Refresh();
                CleanupParentEmptyNode(parent);
            } else if (ParametersTree.SelectedItem is TreeViewItem branch) {
                MessageBoxResult result = MessageBox.Show($"Are you sure you want to delete branch \"{branch.Header}\"?", "Delete reference", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) {
                    return;
                }
                // The parent must be captured before the branch is detached; `GetParent` on a
                // detached item returns null. For a top-level branch the parent is null and
                // `CleanupParentEmptyNode` returns at once.
                TreeViewItem parent = GetParent(branch);
                RemoveVisualAndParametersAndTreeViewItemItSelf(branch);
                CleanupParentEmptyNode(parent);
            }

            UpdateCounter();
            ButtonSave!.IsEnabled = true;
        }

        /// <summary>
        /// Adds new parameters from a chosen file into "Proto_Beta1+\Parameters.json" in that
        /// file's folder. It loads that file as the base, merges add-only (no delete, no update),
        /// and writes the result back without a key. The tree is not refreshed.
        /// </summary>
        private void ButtonAddNewParamsToAllParamFile_Click(object sender, RoutedEventArgs e) {
            var openFileDialog = new OpenFileDialog() { Filter = "Json files (*.json)|*.json" };
            bool? result = openFileDialog.ShowDialog();
            if (result is not true) {
                return;
            }
            DirectoryInfo? di = Directory.GetParent(openFileDialog.FileName);
            // The relative part is appended to the picked file's folder, e.g. picking "dir\A.json"
            // targets "dir\Proto_Beta1+\Parameters.json".
            var Proto_Beta1Path = System.IO.Path.Combine(di!.FullName, "Proto_Beta1+\\Parameters.json");
            bool protoLoaded = false;
            // A corrupted-parameters error still leaves the file loaded, so it is tolerated; any
            // other `ManagedException` is rethrown.
            Invoker.HandleToMessageBox(() => {
                try {
                    LoadParametersFile(Proto_Beta1Path);
                } catch (CommonException.ManagedException ex) {
                    if(ex.Code != CommonException.Data.ErrorCodes.LoadedCorruptedParameters) {
                        throw;
                    }
                }
                // This line is reached only when the lambda runs to its end without an escaping
                // exception, so any other load failure stops the handler before the merge.
                protoLoaded = true;
            });
            if (!protoLoaded) {
                return;
            }
            // Add-only merge: existing entries keep their values and nothing is deleted, so
            // `_added` is the only meaningful counter.
            Invoker.HandleToMessageBox(() => MergeParametersFile(openFileDialog.FileName, false, true, false));
            Invoker.HandleToMessageBox(() => SaveParameterFileNoHashKey(Proto_Beta1Path));
            // The written file has an empty key, so loading it later triggers the
            // corrupted-parameters check.
            MessageBox.Show($"Proto_Beta1+: Merge parameters done.\n{_added} added");
        }

        #endregion MainWindow Button Callbacks

        /// <summary>
        /// Rebuilds the tree from the current filter, collapsed, then expands the branches holding
        /// matching parameters. Matching is case-insensitive.
        /// </summary>
        private void ButtonSearch_Click(object sender, RoutedEventArgs e) {
            // The rebuild runs even when the search text is empty, which collapses the tree and
            // reports "0 parameter found".
            ReloadTreeView(_displayedParameters);
            var nbParam = 0;
            if (string.IsNullOrEmpty(TextBoxSearch.Text) == false) {
                var searchParam = TextBoxSearch.Text.ToLower();
                foreach (IParameter parameter in _parameters) {
                    // Scans the full list, but a hit is counted only when `GetParameterTreeView`
                    // finds it in the filtered tree. Parameters hidden by the filter are therefore
                    // neither expanded nor counted.
                    if (parameter.Name.ToLower().Contains(searchParam)) {
                        var nameParam = DecodeParameterName(parameter.Name);
                        // The text must occur in the last name segment. For
                        // "Instrument.Primary.TubePressure.Value", a search for "press" passes the
                        // full-name test but fails on "Value", so it is not counted.
                        if (nameParam[1].ToLower().Contains(searchParam)) {
                            var tvi = GetParameterTreeView(nameParam[0], nameParam[1]);
                            if (tvi != null) {
                                ExpandItemInTreeView(tvi);
                                ++nbParam;
                            }
                        }
                    }
                }
            }
            // Both 0 and 1 produce the singular wording.
            TextBlockSearch.Text = nbParam > 1 ? $"{nbParam} parameters found" : $"{nbParam} parameter found";
        }

        private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                ButtonSearch_Click(sender, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Update needs a leaf; Delete accepts a leaf or a branch. The reference prefix used by Add
        /// is recomputed for both kinds, and any other selection keeps the previous prefix.
        /// </summary>
        private void ParametersTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            ButtonUpdate.IsEnabled = ParametersTree.SelectedItem is ParameterItem;
            ButtonDelete.IsEnabled = ParametersTree.SelectedItem is ParameterItem || ParametersTree.SelectedItem is TreeViewItem;
            if (ParametersTree.SelectedItem is TreeViewItem branch) {
                var stringBuilder = new StringBuilder();
                stringBuilder.Insert(0, branch.Header);
                // Walks up the ancestors and prepends each header. A "Primary" branch under
                // "Instrument" yields "Instrument.Primary", stored as "Instrument.Primary.".
                for(var item = GetParent(branch); item != null; item = GetParent(item)) {
                    stringBuilder.Insert(0, item.Header?.ToString() + ".");
                }
                _parameterReference = $"{stringBuilder}.";
            }
            if (ParametersTree.SelectedItem is ParameterItem item2) {
                _parameterReference = item2.Reference + ".";
            }
        }

        /// <summary>
        /// Opens `ParameterWindow` on a parameter and, if OK was pressed, mirrors the result in the
        /// lists and the tree. A null `parameterItem` means add; otherwise the existing leaf is
        /// replaced.
        /// </summary>
        private void AddOrUpdateParameter(ParameterItem parameterItem, IParameter parameter) {
            var id = _parameters.FindIndex(e => e.Name == parameter.Name);
            // The `Id` is one past the found index for an existing name (index 4 gives 5), or
            // `_parameters.Count` for a new one (10 items give 10).
            id = _parameters.FindIndex(e => e.Name == parameter.Name) < 0 ? _parameters.Count : id + 1;
            var parameterWindw = new ParameterWindow {
                Id = id,
                Parameter = parameter,
                Parameters = _parameters
            };
            // The window is shown modelessly, and the loop keeps pumping dispatcher work at
            // Background priority until it is hidden. The code after it then behaves like a modal
            // result.
            parameterWindw.Show();
            while (parameterWindw.IsVisible) {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
            // The new tree leaf takes its fields from `parameter` after the dialog closes, split
            // into branch path and last segment.
            if (parameterWindw.OkButtonPressed == true) {
                var names = DecodeParameterName(parameter.Name);
                ParameterItem item = new ParameterItem {
                    Id = id,
                    Reference = names[0],
                    Name = names[1],
                    IsValidated = parameter.IsAdjusted,
                    Kind = parameter.Kind,
                    Unit = parameter.Unit,
                    Value = parameter.Value,
                    Comments = parameter.Comments
                };
                // In add mode, the parameter from the dialog goes into both the master and the
                // displayed list whatever the active filter, then gets a leaf whose branches are
                // created and expanded as needed.
                if (parameterItem == null) {
                    _parameters.Add(parameterWindw.Parameter);
                    _displayedParameters.Add(parameterWindw.Parameter);
                    TreeViewItem tvi = AddParameterTreeView(item);
                    item.InTreeViewItem = tvi!;
                    SortBranchTreeView(tvi.Items);
                    ExpandItemInTreeView(tvi!);
                } else {
                    // The old leaf's branch is captured before removal so it can be pruned if it
                    // is left empty, for instance when the edit moved the parameter under another
                    // reference.
                    TreeViewItem item2 = GetParameterTreeView(parameterItem.Reference, parameterItem.Name)!;
                    RemoveParameterTreeView(parameterItem.Reference, parameterItem.Name);
                    TreeViewItem tvi = AddParameterTreeView(item);
                    item.InTreeViewItem = tvi!;
                    CleanupParentEmptyNode(item2);
                    SortBranchTreeView(tvi.Items);
                    // Top-level branches are re-sorted by name because a new top-level branch may
                    // have been appended.
                    ParametersTree.Items.SortDescriptions.Clear();
                    ParametersTree.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    ExpandItemInTreeView(tvi!);
                }
                UpdateCounter();
                ButtonSave!.IsEnabled = true;
            }
        }

        /// <summary>
        /// Update number of parameters in counter
        /// </summary>
        private void UpdateCounter() {
            // The count is of the filtered list. "1 parameter" and "0 parameter" use the singular,
            // and Merge, Search and the search box are enabled only when at least one parameter is
            // shown.
            int paramsNb = _displayedParameters.Count;
            ParametersCount.Text = paramsNb < 2 ? $"{paramsNb} parameter" : $"{paramsNb} parameters";
            ParametersCount.Text = ParametersCount.Text + " " + TitleApplication;
            ButtonMerge.IsEnabled = paramsNb > 0;
            ButtonSearch.IsEnabled = paramsNb > 0;
            TextBoxSearch.IsEnabled = paramsNb > 0;
        }

        /// <summary>
        /// Discards the whole tree and rebuilds it, from `paramsList` or from `_parameters` when
        /// null. `expand` opens every branch created.
        /// </summary>
        private void ReloadTreeView(List<IParameter>? paramsList = null, bool expand = false) {
            UpdateCounter();
            var tree = new ParamsTree("Root");
            if (paramsList == null) {
                tree.LoadParameter(_parameters);
            } else {
                tree.LoadParameter(paramsList);
            }
            CleanUpTreeView();
            BuildTreeView(tree);

            // Recursive: each `ParamsTree` child becomes a `TreeViewItem` and each of a node's
            // parameters becomes a leaf in the branch passed as `tvi`. At the top level `tvi` is
            // null, so only children are turned into items there.
            void BuildTreeView(ParamsTree tree, TreeViewItem? tvi = null, TreeViewItem? parent = null) {
                foreach (IParameter parameter in tree.Parameters) {
                    var names = DecodeParameterName(parameter.Name);
                    var param = new ParameterItem {
                        Id = _parameters.FindIndex(cg => cg.Name == parameter.Name) + 1,
                        Reference = names[0],
                        Name = names[1],
                        IsValidated = parameter.IsAdjusted,
                        Kind = parameter.Kind,
                        Unit = parameter.Unit,
                        Value = parameter.Value,
                        Comments = parameter.Comments,
                        InTreeViewItem = tvi
                    };
                    // Each leaf's `Id` is its 1-based position in the full master list, not in the
                    // filtered list being shown.
                    tvi!.Items.Add(param);
                }

                foreach (ParamsTree child in tree.Children) {
                    var tvb = new TreeViewItem {
                        Header = child.NodeName
                    };
                    // Top-level branches go directly into `ParametersTree`; deeper ones go under
                    // their parent branch. Each collection gets a name sort after the insert.
                    if (tvi == null) {
                        ParametersTree.Items.Add(tvb);
                        BuildTreeView(child, tvb, parent);
                        SortBranchTreeView(ParametersTree.Items);
                    } else {
                        tvi.Items.Add(tvb);
                        BuildTreeView(child, tvb, tvi);
                        SortBranchTreeView(tvi.Items);
                    }
                    if(expand == true) {
                        ExpandItemInTreeView(tvb);
                    }
                }
            }
        }

        /// <summary>
        /// Merge the newParameters with the list of parameters
        /// </summary>
        private void MergeParameters(bool delete = true, bool add = true, bool update = true) {
            // Counters restart at zero, so they describe only this merge.
            _deleted = _updated = _added = 0;
            // Remove parameters in parameters that are not in newParameters
            if (delete) {
                // In the delete pass, any current parameter whose name is absent from the new file
                // is removed. With current [A,B,C] and new [B], C is removed at index 2, then A at
                // index 0, giving `_deleted` 2.
                for (int i = _parameters.Count - 1; i >= 0; i--) { // put backward order to be able of removing inside the loop
                    if (_newParameters.Any(p => p.Name == _parameters[i].Name) == false) {
                        _parameters.RemoveAt(i);
                        ++_deleted;
                    }
                }
            }
            // add or update according user settings
            if (update || add) {
                // The loop walks the new list from the end and only appends or replaces, so new
                // items are added in reverse file order until the final sort.
                for (int i = _newParameters.Count - 1; i >= 0; i--) { // put backward order to be able of removing inside the loop
                    var newParameter = _newParameters[i];
                    // Lookup is by name against the list as it is being changed, so a name
                    // repeated in the new file is added once. The later duplicate then goes
                    // through the update branch.
                    var idInParams = _parameters.FindIndex(p => p.Name == newParameter.Name);
                    if (idInParams == -1) {
                        // Not found in actual list
                        if (add) {
                            // A newly added adjustable parameter is marked not adjusted, which
                            // makes it appear under the non-adjusted filter.
                            if (newParameter.Kind == ParameterKind.Adjustable) { // adjustable param are not adjusted after merging
                                newParameter.IsAdjusted = false;
                            }
                            _parameters.Add(newParameter);
                            ++_added;
                        }
                    } else {
                        // the parameter is also present in _parameters
                        if (update) {
                            // An existing entry is replaced only when the current or the incoming
                            // version is Constant. Two adjustable versions keep the current value,
                            // so adjusted values survive the merge.
                            if ((_parameters[idInParams].Kind == ParameterKind.Constant) || (newParameter.Kind == ParameterKind.Constant)) {
                                // only update parameters in case one of those concerned is read_only
                                _parameters[idInParams] = newParameter; // replace parameter in tge list
                                ++_updated;
                            }
                        }
                    }
                }
            }
            // Restores sorted order after additions at the end and replacements in place.
            _parameters.Sort(); // sort parameters in case new parameter have been added a the end of the list
        }

        /// <summary>
        /// Splits a dotted name into the path before the last dot and the last segment:
        /// "Instrument.Primary.TubePressure.Value" gives ["Instrument.Primary.TubePressure",
        /// "Value"].
        /// </summary>
        private static string[] DecodeParameterName(string parameterName) {
            string[] referenceNames = parameterName.Split('.');
            var reference = referenceNames[0];
            for (var level = 1; level < referenceNames.Length - 1; level++) {
                reference += "." + referenceNames[level];
            }
            // With no dot, "Foo" gives ["Foo", "Foo"], because the loop never runs and `[^1]` is
            // the same single element.
            return new[] { reference, referenceNames[^1] };
        }

        /// <summary>
        /// Closing is cancelled only when there are unsaved edits and the user answers No.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e) {
            if (ButtonSave!.IsEnabled) {
                var result = MessageBox.Show("Quit without saving ?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                e.Cancel = result == MessageBoxResult.No;
            }
        }

        /// <summary>
        /// The keys call the click handlers directly, so they act even while the matching button is
        /// disabled. Insert always opens the add dialog; Enter and Delete still check the selection
        /// themselves.
        /// </summary>
        private void ParametersTree_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Insert) {
                ButtonAdd_Click(sender, new RoutedEventArgs());
                e.Handled = true;
            } else if (e.Key == Key.Enter) {
                ButtonUpdate_Click(sender, new RoutedEventArgs());
                e.Handled = true;
            } else if (e.Key == Key.Delete) {
                ButtonDelete_Click(sender, new RoutedEventArgs());
                e.Handled = true;
            }
        }


        /// <summary>
        /// sorts the item list of a treeview branch by name
        /// </summary>
        private static void SortBranchTreeView(ItemCollection tvi) {
            // Clearing first keeps exactly one sort rule, ascending on each item's `Name`
            // property.
            tvi.SortDescriptions.Clear();
            tvi.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Returns the `TreeViewItem` that owns `item`.
        /// </summary>
        private static TreeViewItem? GetParent(TreeViewItem item) {
            var parent = ItemsControl.ItemsControlFromItemContainer(item);
            if (parent == null) return null;
            // For a top-level item the owner is the `TreeView` itself, which is not a
            // `TreeViewItem`, so the result is null. That null is what ends the upward walks
            // elsewhere in this class.
            return parent as TreeViewItem;
        }

        /// <summary>
        /// Expand all the tree nodes to the item
        /// </summary>
        private static void ExpandItemInTreeView(TreeViewItem item) {
            // Recurses to the root first, so every ancestor is expanded before the item itself.
            var parent = GetParent(item);
            if (parent != null) {
                ExpandItemInTreeView(parent);
            }
            item.IsExpanded = true;
        }

        /// <summary>
        /// Get TreeViewItem corresponding to the param node
        /// </summary>
        private TreeViewItem? GetParameterTreeView(string parameterReference, string parameterName) {
            // Depth-first search that returns the branch containing the matching leaf, not the
            // leaf. The first match wins.
            TreeViewItem? SearchInTree(TreeViewItem? tvi) {
                TreeViewItem? element = null;
                foreach (object o in tvi!.Items) {
                    // Leaves are compared on both `Reference` and `Name`, so the same last segment
                    // under different paths is not confused.
                    if (o is ParameterItem) {
                        if (((ParameterItem)o).Reference.Equals(parameterReference) && ((ParameterItem)o).Name.Equals(parameterName)) {
                            element = tvi;
                        }
                    } else {
                        element = SearchInTree(o as TreeViewItem);
                    }

                    if (element != null) break;
                }
                return element;
            }
            // Only `TreeViewItem`s sit at the top level, so the search starts from each top-level
            // branch.
            foreach (TreeViewItem item in ParametersTree.Items.OfType<TreeViewItem>()) {
                TreeViewItem? element = SearchInTree(item);
                if (element != null)
                    return element;
            }
            return null;
        }

        /// <summary>
        /// Removes the leaf matching both parts of the name from the first branch found to hold it.
        /// The search stops immediately after the removal, which also ends the enumeration of the
        /// collection that was just changed.
        /// </summary>
        private void RemoveParameterTreeView(string parameterReference, string parameterName) {
            // Returns true as soon as a direct child leaf is removed, which stops the outer loop.
            bool RemoveInTree(TreeViewItem tvi) {
                bool value = false;
                foreach (object item in tvi!.Items) {
                    if (item is ParameterItem) {
                        if (((ParameterItem)item).Reference.Equals(parameterReference) && ((ParameterItem)item).Name.Equals(parameterName)) {
                            tvi.Items.Remove(item);
                            return true;
                        }
                    } else {
                        value = RemoveInTree(item as TreeViewItem);
                    }
                }
                // A branch found empty after its scan is detached from its parent branch.
                if(tvi.Items.Count==0) {
                    var parent = GetParent(tvi);
                    parent.Items.Remove(tvi);
                }
                return value;
            }

            foreach (TreeViewItem item in ParametersTree.Items.OfType<TreeViewItem>()) {
                if (RemoveInTree(item))
                    return;
            }
        }

        /// <summary>
        /// Finds or creates the branch path for a dotted reference and returns its deepest branch.
        /// In the tuple from `GetReferences`, the element named `restRef` holds the first segment
        /// and `nodeName` holds the remainder.
        /// </summary>
        private TreeViewItem CreateAndGetBranchTreeView(string parameterReference) {
            (string? restRef, string? nodeName) firstLevelRef = GetReferences(parameterReference);
            // For "Instrument.Primary", `restRef` is "Instrument" and is looked up among the
            // top-level headers; "Primary" is then resolved under it.
            var firstLevelExistingBranch = ParametersTree.Items.OfType<TreeViewItem>().FirstOrDefault(p => p.Header.Equals(firstLevelRef.restRef));
            if (firstLevelExistingBranch != null) {
                // other references in tree
                return CreateAndGetBranchTreeView(firstLevelExistingBranch, GetReferences(firstLevelRef.nodeName));
            } else {
                var newbranch = new TreeViewItem {
                    Header = firstLevelRef.restRef
                };
                ParametersTree.Items.Add(newbranch);
                return CreateAndGetBranchTreeView(newbranch, GetReferences(firstLevelRef.nodeName));
            }
        }

        /// <summary>
        /// Places the leaf in its (possibly new) branch. An existing leaf with the same name in
        /// that branch is replaced, so an update does not leave a duplicate.
        /// </summary>
        private TreeViewItem AddParameterTreeView(ParameterItem param) {
            TreeViewItem tvi = CreateAndGetBranchTreeView(param.Reference);
            // Delete item already added
            var existingParam = tvi!.Items.OfType<ParameterItem>().Where(p => p.Name.Equals(param.Name)).FirstOrDefault();
            if (existingParam != null) {
                tvi.Items.Remove(existingParam);
            }
            tvi.Items.Add(param);
            tvi.Items.Refresh();
            return tvi;
        }

        /// <summary>
        /// Deletes a branch: every parameter under it, at any depth, is removed from both lists,
        /// its collections are emptied, and the branch is detached from its parent or from the tree
        /// root.
        /// </summary>
        private void RemoveVisualAndParametersAndTreeViewItemItSelf(TreeViewItem item) {
            void RemoveInTreeView(ItemCollection? tvi)  {
                foreach (object tv in tvi!) {
                    if (tv is ParameterItem) {
                        // Leaves are matched to master entries by the full name rebuilt from
                        // `Reference` and `Name`.
                        var param = _parameters.First(p => p.Name == ((ParameterItem)tv).Reference + "." + ((ParameterItem)tv).Name);
                        if (param == null) {
                            throw new Exception(((ParameterItem)tv).Reference + "." + ((ParameterItem)tv).Name + " not found in _parameters list");
                        }
                        _parameters.Remove(param);
                        _displayedParameters.Remove(param);
                    } else {
                        RemoveInTreeView((tv as TreeViewItem)!.Items);
                    }
                }
                // Each collection is cleared only after its enumeration has finished, so the
                // foreach is not changing the collection it walks.
                tvi.Clear();
            }
            RemoveInTreeView(item.Items);
            item.Items.Clear();

            // A top-level branch has no `TreeViewItem` parent, so it is removed from
            // `ParametersTree` directly.
            TreeViewItem? parent = GetParent(item);
            if (parent != null) {
                parent.Items.Remove(item);
            } else {
                ParametersTree.Items.Remove(item);
            }
        }

        /// <summary>
        /// Empties every branch from the deepest level up, then the top level, before
        /// `ReloadTreeView` builds a fresh tree.
        /// </summary>
        private void CleanUpTreeView() {
            void CleanUpTreeViewInTree(TreeViewItem tvi) {
                foreach (var item in tvi.Items.OfType<TreeViewItem>()) {
                   CleanUpTreeViewInTree(item);
                }
                tvi.Items.Clear();
            }

            foreach (TreeViewItem tvi in ParametersTree.Items.OfType<TreeViewItem>()) {
                CleanUpTreeViewInTree(tvi);
            }
            ParametersTree.Items.Clear();
        }

        /// <summary>
        /// Walks upward removing empty branches. If C is empty and is B's only child, C is removed
        /// from B, then B from A. The walk stops at the first ancestor that still has items.
        /// </summary>
        private void CleanupParentEmptyNode(TreeViewItem tvi) {
            if (tvi == null) return;
            var parent = GetParent(tvi);
            // Each step moves `tvi` up to the former parent, so the emptiness test applies to that
            // parent once its child has been removed.
            while (parent != null && tvi.Items.Count == 0) {
                parent.Items.Remove(tvi);
                parent.Items.Refresh();

                var temp = parent;
                parent = GetParent(parent);
                tvi = temp;
            }
            // When the walk reaches the top level and that branch is empty too, it is removed from
            // the tree root.
            if (parent == null && tvi.Items.Count == 0) {
                ParametersTree.Items.Remove(tvi);
                ParametersTree.Items.Refresh();
            }
        }

        /// <summary>
        /// Each filter builds a new list with `FindAll`, so `_displayedParameters` never shares a
        /// list instance with `_parameters`.
        /// </summary>
        private void RadioButton_ConstantOnly() {
            _displayedParameters = _parameters.FindAll(a => a.Kind == ParameterKind.Constant).ToList();
            ReloadTreeView(_displayedParameters);
        }
        private void RadioButton_AdjustableOnly() {
            _displayedParameters = _parameters.FindAll(a => a.Kind == ParameterKind.Adjustable).ToList();
            ReloadTreeView(_displayedParameters);
        }
        /// <summary>
        /// The non-adjusted view opens every branch so that pending adjustments are visible at
        /// once.
        /// </summary>
        private void RadioButton_NonAdjustedAdjustable() {
            _displayedParameters = _parameters.FindAll(a => !a.IsAdjusted && a.Kind == ParameterKind.Adjustable).ToList();
            ReloadTreeView(_displayedParameters, true);
        }
        private void RadioButton_ConstantAndAdjustable() {
            _displayedParameters = _parameters.ToList();
            ReloadTreeView(_displayedParameters);
        }

        /// <summary>
        /// Disable WPF Tablet Support
        /// </summary>
        public static void DisableWPFTabletSupport() {
            // Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = Tablet.TabletDevices;
            // When tablet devices exist, reflection reaches the non-public `StylusLogic` of
            // `InputManager.Current`.
            if (devices.Count > 0) {
                // Get the Type of InputManager.
                Type inputManagerType = typeof(InputManager);
                // Call the StylusLogic method on the InputManager.Current instance.  
                object? stylusLogic = inputManagerType.InvokeMember("StylusLogic", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null, InputManager.Current, null);
                // While `Tablet.TabletDevices` is not empty, `OnTabletRemoved` is invoked with
                // index 0. The loop therefore depends on each call shrinking that collection.
                if (stylusLogic != null) {
                    // Get the type of the sylusLogic returned from the call to StylusLogic.
                    var stylusLogicType = stylusLogic.GetType();
                    // Loop until there are no more devices to remove.  
                    while (devices.Count > 0) {
                        // Remove the first tablet device in the devices collection.  
                        stylusLogicType.InvokeMember("OnTabletRemoved", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, stylusLogic, new object[] { (uint)0 });
                    }
                }
            }
        }

        private void OpenPopup_Click(object sender, RoutedEventArgs e) {
            popupBox.IsPopupOpen = true;
        }

        /// <summary>
        /// Expand and Collapse both rebuild the tree from the filtered list; collapsing works
        /// because new items start collapsed.
        /// </summary>
        private void ExpandAllClick(object sender, RoutedEventArgs e) {
            ReloadTreeView(_displayedParameters, true);
        }

        /// <summary>
        /// Any expansion done by an earlier search is discarded by this rebuild.
        /// </summary>
        private void CollapseAllClick(object sender, RoutedEventArgs e) {
            ReloadTreeView(_displayedParameters, false);
        }

        /// <summary>
        /// Fires for filter radio buttons. It exits while no file is loaded, otherwise picks the
        /// filter by comparing the sender with the four named buttons, then closes the popup.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e) {
            if(_fileInfo == null) {
                // Prevent doing actions before opening any file (typically loading parameters from .json)
                return;
            }
            // The direct cast throws if the event comes from something that is not a
            // `RadioButton`.
            var radioButton = (RadioButton)sender;
            if (radioButton == rdBtn1) {
                RadioButton_ConstantOnly();
            } else if (radioButton == rdBtn2) {
                RadioButton_AdjustableOnly();
            } else if (radioButton == rdBtn3) {
                RadioButton_NonAdjustedAdjustable();
            } else if (radioButton == rdBtn4) {
                RadioButton_ConstantAndAdjustable();
            }
            popupBox.IsPopupOpen = false;
        }

        /// <summary>
        /// Structure to identify the reference to find in a tree view
        /// </summary>
        private struct SearchReferenceStruct{
            /// <summary>
            /// parameter reference without the last word
            /// ie: in an Instrument.Primary.TubePressure.Value, parameterReference is Instrument.Primary.TubePressure
            /// </summary>
            public string? parameterReference;
            /// <summary>
            /// last word of the parameter reference
            /// ie: in an Instrument.Primary.TubePressure.Value, parameterName is Value
            /// </summary>
            public string? parameterName;
        }

        /// <summary>
        /// Get parameter reference at 1st level and rest of the reference
        /// ie: in Parameters.Instrument.Primary.TubePressure.Value,
        ///     firstReference (whereAmI.Item1) is Parameters
        ///     whereAmI.Item2 is Instrument.Primary.TubePressure.Value
        /// </summary>
        private static (string? restRef, string? nodeName) GetReferences(string? restRef) {
            // A null reference gives (null, null), which ends the branch recursion.
            if (restRef == null) return (null, null);
            var refs = restRef?.Split('.').ToList();

            var nodeName = refs[0];
            string? restRefs = null;
            refs.RemoveAt(0);
            // The remainder is null once no segments are left: "Primary.TubePressure" gives
            // ("Primary", "TubePressure"), and "TubePressure" gives ("TubePressure", null).
            if (refs.Count >= 1) {
                restRefs = string.Join(".", refs);
            }
            return (nodeName, restRefs);
        }

        /// <summary>
        /// Descends one segment per call below `tvi`, reusing a child branch whose header matches
        /// and creating one otherwise. Only `TreeViewItem` children are examined, so leaves in the
        /// same branch are ignored.
        /// </summary>
        private static TreeViewItem CreateAndGetBranchTreeView(TreeViewItem tvi, (string? restRef, string? nodeName) whereAmI) {
            // No segment left means `tvi` is the target branch for the leaf.
            if (whereAmI.restRef == null) return tvi;
            TreeViewItem? node = null!;
            // The first matching header wins; its recursive result is the deepest branch of the
            // path.
            foreach (var tv in tvi.Items.OfType<TreeViewItem>()) {
                if (tv.Header.Equals(whereAmI.restRef)) {
                    node = tvi;
                    node = CreateAndGetBranchTreeView(tv, GetReferences(whereAmI.nodeName));
                }
                if (node != null) break;
            }

            // No child matched, so a new branch is appended and the rest of the path is built
            // beneath it.
            if (node == null) {
                var newbranch = new TreeViewItem {
                    Header = whereAmI.restRef
                };
                tvi.Items.Add(newbranch);
                node = CreateAndGetBranchTreeView(newbranch, GetReferences(whereAmI.nodeName));
            }

            return node;
        }
#pragma warning restore 8618
#pragma warning restore CS8618 // must contain a non-null value
    }
}
