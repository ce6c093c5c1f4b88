/*
 * Adds capacity, product-filter, auto-fill and throughput controls to the game's storage
 * inspector. Widget events call singleton managers and hooks: EVVANORCapacityManager,
 * EVVANORAutoFillManager, the product-supported hooks and the transfer hooks. Observers on the
 * inspected Entity read those singletons' state back into the labels, slider, fields and toggles.
 * The slider and the capacity field share one value: moving the slider only rewrites the text, and
 * a capacity is applied only when the edit ends or Confirm is pressed. The Keep Full, Keep Empty
 * and Clear buttons are created only when the sandbox cannot cheat.
 */
using System;
using EVVANOR.StorageMOD.Core;
using Mafi;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Syncers;
using Mafi.Core.Vehicles;
using Mafi.Localization;
using Mafi.Unity.InputControl;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Inspectors;
using Mafi.Unity.Ui.Library.Inspectors;
using Mafi.Unity.Ui.Vehicles;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Core.Entities;
using Mafi.Core.Trains;

namespace EVVANOR.StorageMOD.UI
{
    /// <summary>
    /// Main EVVANOR StorageMOD inspector UI component.
    /// Extends BaseStorageInspector with EVVANOR-specific controls in the left panel
    /// and auto-fill mode buttons in the top-left display area.
    /// </summary>
    public abstract class EVVANORStorageInspector : BaseStorageInspector<Storage>
    {
        // ========== Left Panel EVVANOR Elements ==========
        private Label     _evvanorTitleLabel;
        private Label     _evvanorCurrentCapLabel;
        private Label     _evvanorDefaultCapLabel;
        /// <summary>
        /// The slider never applies a capacity itself; its value only reaches the game through the
        /// text in _evvanorCapacityInput.
        /// </summary>
        private Slider    _evvanorSlider;
        private TextField _evvanorCapacityInput;
        private Toggle    _evvanorAllowAllToggle;
        private Toggle    _evvanorAllowAllTrucksToggle;
        private ButtonText _evvanorRestoreBtn;
        private ButtonText _evvanorConfirmBtn;
        private ButtonText _evvanorSetDefaultBtn;

        // ========== Top-Left Display Buttons ==========
        private ButtonIcon _evvanorKeepFullBtn;
        /// <summary>
        /// These auto-fill buttons stay null when cheats are available, so any code touching them
        /// must check for null first.
        /// </summary>
        private ButtonIcon _evvanorKeepEmptyBtn;
        private ButtonIcon _evvanorClearBtn;

        // ========== Throughput Control ==========
        private Label     _evvanorThroughputLabel;
        /// <summary>
        /// The throughput shown and entered here is read without any entity argument, so every
        /// inspected storage shows the same value.
        /// </summary>
        private TextField _evvanorThroughputInput;
        private ButtonText _evvanorThroughputApplyBtn;

        // ========== Constructor ==========

        protected EVVANORStorageInspector(
            UiContext context,
            VehicleBuffersRegistry vehicleBuffersRegistry,
            AssignedBuildingsHighlighter highlighter,
            BuildingsAssigner buildingsAssigner,
            TruckJobsFilterManager trucksJobFilter,
            VehiclesManagementWindow.Controller vehiclesMgmtController,
            TrainStationManager trainStationManager,
            NewInstanceOf<AssignedBuildingsHighlighter> trainStationHighlighter)
            : base(context,
                   vehicleBuffersRegistry,
                   highlighter,
                   buildingsAssigner,
                   trucksJobFilter,
                   vehiclesMgmtController,
                   trainStationManager,
                   trainStationHighlighter)
        {
            // The top buttons are built first so that their fields are already set, or
            // deliberately left null, before the panel's observers that update their selected
            // state are registered.
            BuildTopButtons();
            BuildEVVANORPanel();
        }

        // ========== Build Top-Left Buttons ==========

        private void BuildTopButtons()
        {
            // Only shown when cheats are not available
            if (Context.SandboxManager.CanCheat) return;

            _evvanorKeepFullBtn = new ButtonIcon("Assets/Unity/UserInterface/General/KeepFull.svg")
                .Tooltip(ModTranslation.Loc("Keep Full"))
                .Toggleable()
                .OnClick(() =>
                {
                    // Clicks can arrive while no storage is inspected; every handler that uses
                    // Entity returns early in that case.
                    if (Entity == null) return;
                    int id = Entity.Id.Value;
                    EVVANORAutoFillMode current = EVVANORAutoFillManager.Instance.EVVANORGetAutoFillMode(id);
                    // Toggles between KeepFull and Manual. For example, if the current mode is
                    // KeepEmpty, newMode becomes KeepFull, not Manual.
                    EVVANORAutoFillMode newMode = (current == EVVANORAutoFillMode.KeepFull)
                        ? EVVANORAutoFillMode.Manual
                        : EVVANORAutoFillMode.KeepFull;
                    EVVANORAutoFillManager.Instance.EVVANORSetAutoFillMode(Entity, newMode);
                    // Both buttons are set by hand because the modes exclude each other: selecting
                    // Keep Full must visibly deselect Keep Empty.
                    _evvanorKeepFullBtn.Selected(newMode == EVVANORAutoFillMode.KeepFull);
                    _evvanorKeepEmptyBtn.Selected(false);
                    // Entering KeepFull also fills the storage once, right away. Switching back to
                    // Manual leaves the contents as they are.
                    if (newMode == EVVANORAutoFillMode.KeepFull)
                        EVVANORAutoFillManager.Instance.EVVANORFillStorage(Entity);
                });

            _evvanorKeepEmptyBtn = new ButtonIcon("Assets/Unity/UserInterface/General/KeepEmpty.svg")
                .Tooltip(ModTranslation.Loc("Keep Empty"))
                .Toggleable()
                .OnClick(() =>
                {
                    if (Entity == null) return;
                    int id = Entity.Id.Value;
                    EVVANORAutoFillMode current = EVVANORAutoFillManager.Instance.EVVANORGetAutoFillMode(id);
                    // Mirrors the Keep Full handler: a second click on an active Keep Empty
                    // returns the storage to Manual.
                    EVVANORAutoFillMode newMode = (current == EVVANORAutoFillMode.KeepEmpty)
                        ? EVVANORAutoFillMode.Manual
                        : EVVANORAutoFillMode.KeepEmpty;
                    EVVANORAutoFillManager.Instance.EVVANORSetAutoFillMode(Entity, newMode);
                    _evvanorKeepFullBtn.Selected(false);
                    _evvanorKeepEmptyBtn.Selected(newMode == EVVANORAutoFillMode.KeepEmpty);
                    // Entering KeepEmpty clears the storage once, at the moment of the switch.
                    if (newMode == EVVANORAutoFillMode.KeepEmpty)
                        EVVANORAutoFillManager.Instance.EVVANORClearStorage(Entity);
                });

            // A one-shot action that is not toggleable. It clears the storage without changing the
            // stored auto-fill mode.
            _evvanorClearBtn = new ButtonIcon("Assets/Unity/UserInterface/General/Trash128.png")
                .Tooltip(ModTranslation.Loc("Clear Storage"))
                .PaddingLeftRight(8)
                .OnClick(() =>
                {
                    if (Entity == null) return;
                    EVVANORAutoFillManager.Instance.EVVANORClearStorage(Entity);
                });

            // The three buttons are added to the top-left display area in this order: Keep Full,
            // Keep Empty, Clear.
            TopLeftDisplays.Add(_evvanorKeepFullBtn, _evvanorKeepEmptyBtn, _evvanorClearBtn);
        }

        // ========== Build EVVANOR Left Panel ==========

        private void BuildEVVANORPanel()
        {
            AddPanelRow(row => row.JustifyItemsCenter(),
                _evvanorTitleLabel = new Label(ModTranslation.Loc("EVVANOR Storage Master"))
                    .TextAlign(TextAlignment.Center)
                    .FontStyle(FontStyle.Bold)
                    .FlexGrow(1f));

            // The current and default capacity labels share one row with equal flex, so the
            // current value sits left and the default sits right.
            AddPanelRow(row => row.JustifyItemsSpaceBetween(),
                _evvanorCurrentCapLabel = new Label(ModTranslation.Loc("Current: --"))
                    .TextAlign(TextAlignment.MiddleLeft)
                    .FlexGrow(0.5f),
                _evvanorDefaultCapLabel = new Label(ModTranslation.Loc("Default: --"))
                    .TextAlign(TextAlignment.MiddleRight)
                    .FlexGrow(0.5f));

            AddPanelRow(row => row.JustifyItemsCenter(),
                _evvanorSlider = new Slider()
                    .FlexGrow(1f)
                    .OnValueChanged(EVVANOROnSliderChanged));

            // CharLimit(9) caps input at 999,999,999, which is below int.MaxValue, so int.TryParse
            // cannot overflow. The 100,000,000 ceiling is then enforced in
            // EVVANORApplyCapacityFromInput.
            AddPanelRow(row => row.JustifyItemsSpaceBetween(),
                _evvanorCapacityInput = new TextField()
                    .PositiveIntegersOnly()
                    .CharLimit(9)
                    .Placeholder(ModTranslation.Loc("Enter Capacity"))
                    .OnEditEnd(_ => EVVANORApplyCapacityFromInput())
                    .FlexGrow(1f),

                _evvanorConfirmBtn = new ButtonText(ModTranslation.Loc("Confirm"))
                    .TextAlign(TextAlignment.Center)
                    .OnClick(EVVANORApplyCapacityFromInput),

                _evvanorAllowAllToggle = new Toggle(false),

                _evvanorAllowAllTrucksToggle = new Toggle(false),

                _evvanorRestoreBtn = new ButtonText(ModTranslation.Loc("Restore"))
                    .TextAlign(TextAlignment.Center)
                    .OnClick(EVVANORRestoreCapacity),

                _evvanorSetDefaultBtn = new ButtonText(ModTranslation.Loc("Set as Default"))
                    .TextAlign(TextAlignment.Center)
                    .OnClick(EVVANORSetAsDefault)
            );

            // The toggles were created inline without labels or callbacks, so those are attached
            // here after the row is built.
            _evvanorAllowAllToggle.SetLabel(ModTranslation.Loc("Allow All"));
            _evvanorAllowAllToggle.OnValueChanged(EVVANOROnAllowAllChanged);

            _evvanorAllowAllTrucksToggle.SetLabel(ModTranslation.Loc("Allow All Trucks"));
            _evvanorAllowAllTrucksToggle.OnValueChanged(EVVANOROnAllowAllTrucksChanged);

            // This label is never stored in a field or updated, so it only serves as an empty
            // italic spacer row.
            AddPanelRow(row => row.JustifyItemsCenter(),
                new Label(default(LocStrFormatted))
                    .TextAlign(TextAlignment.Center)
                    .FontStyle(FontStyle.Italic)
                    .FlexGrow(1f));

            // Throughput settings section
            AddPanelRow(row => row.JustifyItemsCenter(),
                new Label(ModTranslation.Loc("─── Throughput Settings ───"))
                    .TextAlign(TextAlignment.Center)
                    .FontStyle(FontStyle.Bold)
                    .FlexGrow(1f));

            // These starting texts are replaced by the entity observer below as soon as a storage
            // is inspected.
            AddPanelRow(row => row.JustifyItemsSpaceBetween(),
                _evvanorThroughputLabel = new Label(ModTranslation.Loc("Max Transfer/Tick: 3"))
                    .TextAlign(TextAlignment.MiddleLeft)
                    .FlexGrow(0.5f),
                new Label(ModTranslation.Loc("(Default: 3)"))
                    .TextAlign(TextAlignment.MiddleRight)
                    .FlexGrow(0.5f));

            // CharLimit(5) allows entries up to 99999. EVVANORApplyThroughput clamps any value
            // into 3 to 7200.
            AddPanelRow(row => row.JustifyItemsSpaceBetween(),
                _evvanorThroughputInput = new TextField()
                    .PositiveIntegersOnly()
                    .CharLimit(5)
                    .Placeholder(ModTranslation.Loc("3-7200"))
                    .OnEditEnd(_ => EVVANORApplyThroughput()),

                _evvanorThroughputApplyBtn = new ButtonText(ModTranslation.Loc("Apply"))
                    .TextAlign(TextAlignment.Center)
                    .OnClick(EVVANORApplyThroughput)
            );

            // Register observers for entity changes
            this.Observe(() => Entity).Do(entity =>
            {
                if (entity == null) return;
                // The value comes from the IoPort hook's current limit, not from the storage
                // entity. The entity is used only to trigger a refresh.
                int throughput = EVVANORIoPortHook.Instance.CurrentMaxTransfer;
                _evvanorThroughputLabel.Value(ModTranslation.LocFmt("Max Transfer/Tick: {0}", throughput.ToString()));
                _evvanorThroughputInput.Text(throughput.ToString());
            });

            this.Observe(() => Entity).Do(entity =>
            {
                if (entity == null) return;
                // This guard covers the cheat-enabled case, where BuildTopButtons returned before
                // creating the buttons.
                if (_evvanorKeepFullBtn == null || _evvanorKeepEmptyBtn == null) return;
                // Reflects the mode stored per entity id, so reopening a storage shows the mode
                // chosen for it earlier.
                EVVANORAutoFillMode mode = EVVANORAutoFillManager.Instance.EVVANORGetAutoFillMode(entity.Id.Value);
                _evvanorKeepFullBtn.Selected(mode == EVVANORAutoFillMode.KeepFull);
                _evvanorKeepEmptyBtn.Selected(mode == EVVANORAutoFillMode.KeepEmpty);
            });

            this.Observe(() => Entity.Capacity).Do(cap =>
            {
                // The N0 format adds group separators, so a capacity of 12000 shows as "Current:
                // 12,000" under the current culture.
                _evvanorCurrentCapLabel.Value(ModTranslation.LocFmt("Current: {0}", string.Format("{0:N0}", cap.Value)));
                _evvanorSlider.Value(cap.Value, false);
                // Writing the text field keeps later Confirm or Set as Default clicks working from
                // the live capacity rather than stale input.
                _evvanorCapacityInput.Text(cap.Value.ToString());
            });

            this.Observe(() => Entity.Prototype.Capacity).Do(defaultCap =>
            {
                _evvanorDefaultCapLabel.Value(ModTranslation.LocFmt("Default: {0}", string.Format("{0:N0}", defaultCap.Value)));
                // The slider spans the prototype capacity up to EVVANOR_MAX_CAP, the same bounds
                // that EVVANORApplyCapacityFromInput clamps to.
                _evvanorSlider.Range(defaultCap.Value, EVVANORCapacityManager.EVVANOR_MAX_CAP);
            });

            this.Observe(() => Entity).Do(entity =>
            {
                if (entity == null) return;
                // Allow All is looked up per entity id, so each storage shows its own toggle
                // state.
                bool enabled = EVVANORIsProductSupportedHook.Instance.EVVANORIsAllowAllEnabled(entity.Id.Value);
                _evvanorAllowAllToggle.Value(enabled);
            });

            this.Observe(() => Entity).Do(entity =>
            {
                if (entity == null) return;
                // Allow All Trucks is read from a global flag, so the same value appears for every
                // inspected storage.
                bool enabled = EVVANORIsTruckProductSupportedHook.Instance.EVVANORIsGlobalAllowAllEnabled();
                _evvanorAllowAllTrucksToggle.Value(enabled);
            });
        }

        // ========== EVVANOR Event Handlers ==========

        private void EVVANOROnSliderChanged(float oldValue, float newValue)
        {
            // The cast truncates the fraction, so a slider value of 1500.7 becomes "1500" in the
            // field.
            _evvanorCapacityInput.Text(((int)newValue).ToString());
        }

        private void EVVANORApplyCapacityFromInput()
        {
            if (Entity == null) return;
            // Text that cannot be parsed, such as an empty field, makes this method do nothing.
            if (int.TryParse(_evvanorCapacityInput.GetText(), out int newCap))
            {
                // The prototype capacity is the lower bound. For example, with a prototype
                // capacity of 1000, an entry of 500 becomes 1000, and the field is rewritten to
                // show the clamped value.
                int minCap = Entity.Prototype.Capacity.Value;
                if (newCap < minCap)
                {
                    newCap = minCap;
                    _evvanorCapacityInput.Text(minCap.ToString());
                }
                // Entries above EVVANOR_MAX_CAP are lowered to it, and the field is rewritten the
                // same way.
                if (newCap > EVVANORCapacityManager.EVVANOR_MAX_CAP)
                {
                    newCap = EVVANORCapacityManager.EVVANOR_MAX_CAP;
                    _evvanorCapacityInput.Text(newCap.ToString());
                }
                // Only the inspected entity's capacity changes. The Entity.Capacity observer then
                // updates the labels and slider.
                EVVANORCapacityManager.Instance.EVVANORChangeEntityCap(Entity, newCap);
            }
        }

        private void EVVANORRestoreCapacity()
        {
            if (Entity == null) return;
            // Restore goes back to the prototype capacity, which Set as Default may have changed
            // earlier.
            int defaultCap = Entity.Prototype.Capacity.Value;
            EVVANORCapacityManager.Instance.EVVANORChangeEntityCap(Entity, defaultCap);
            // Setting the text here keeps the field in step with the restored value.
            _evvanorCapacityInput.Text(defaultCap.ToString());
        }

        private void EVVANORSetAsDefault()
        {
            if (Entity == null) return;
            if (int.TryParse(_evvanorCapacityInput.GetText(), out int newCap))
            {
                // The prototype is written before the entity, so the inspected storage ends up
                // with the same capacity as its prototype.
                EVVANORCapacityManager.Instance.EVVANORChangeProtoCap(Entity.Prototype, newCap);
                EVVANORCapacityManager.Instance.EVVANORChangeEntityCap(Entity, newCap);
            }
        }

        private void EVVANOROnAllowAllChanged(bool enabled)
        {
            if (Entity == null) return;
            // Enabling and disabling go through separate hook calls that are keyed on the
            // inspected entity.
            if (enabled)
                EVVANORIsProductSupportedHook.Instance.EVVANOREnableAllowAll(Entity);
            else
                EVVANORIsProductSupportedHook.Instance.EVVANORDisableAllowAll(Entity);
        }

        /// <summary>
        /// Called when Allow All Trucks toggle changes.
        /// Delegates to EVVANORTruckInspectorHelper for the actual logic.
        /// </summary>
        private void EVVANOROnAllowAllTrucksChanged(bool enabled)
        {
            // No Entity check is needed here because the setting is global rather than tied to the
            // inspected storage.
            EVVANORTruckInspectorHelper.EVVANOROnAllowAllTrucksChanged(enabled);
        }

        /// <summary>
        /// Apply the throughput value from input field.
        /// </summary>
        private void EVVANORApplyThroughput()
        {
            // Text that cannot be parsed leaves both hooks and the label unchanged.
            if (int.TryParse(_evvanorThroughputInput.GetText(), out int newThroughput))
            {
                // Clamp to allowed range
                if (newThroughput < 3)
                {
                    newThroughput = 3;
                    _evvanorThroughputInput.Text(newThroughput.ToString());
                }
                if (newThroughput > 7200)
                {
                    newThroughput = 7200;
                    _evvanorThroughputInput.Text(newThroughput.ToString());
                }

                // Apply both IoPort and storage transfer hooks
                bool transferSuccess = EVVANORStorageTransferHook.Instance.SetTransferLimit(newThroughput);
                // The IoPort limit is set whether or not the storage transfer hook accepted the
                // new value.
                EVVANORIoPortHook.Instance.SetMaxTransferPerTick(newThroughput);

                // Only a successful SetTransferLimit updates the label and writes the log line. On
                // failure the label keeps showing the previous value.
                if (transferSuccess)
                {
                    _evvanorThroughputLabel.Value(ModTranslation.LocFmt("Max Transfer/Tick: {0}", newThroughput.ToString()));
                    Log.Info($"[EVVANOR] Storage throughput updated to {newThroughput} units/tick");
                }
            }
        }
    }
}
