// Stand-in for the game's UI, which is not here: the controls keep what the mod sets on them and
// let the host fire their user actions. Layout calls change nothing, because nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Syncers;
using Mafi.Core.Trains;
using Mafi.Core.Vehicles;
using Mafi.Localization;
using Mafi.Unity.InputControl;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Inspectors;
using Mafi.Unity.Ui.Vehicles;
using Mafi.Unity.UiToolkit.Component;

namespace Mafi.Unity.UiToolkit.Component
{
    public enum TextAlignment
    {
        Center,
        MiddleLeft,
        MiddleRight,
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
    }

    public abstract class UiComponent
    {
        /// <summary>
        /// Set by the container that holds this component, and called after each user action.
        /// </summary>
        internal Action AfterUserAction;

        protected void UserActionDone() => AfterUserAction?.Invoke();
    }

    public static class UiComponentExtensions
    {
        public static T FlexGrow<T>(this T component, float grow) where T : UiComponent => component;
        public static T TextAlign<T>(this T component, TextAlignment alignment) where T : UiComponent => component;
        public static T FontStyle<T>(this T component, FontStyle style) where T : UiComponent => component;
        public static T PaddingLeftRight<T>(this T component, int padding) where T : UiComponent => component;
    }

    /// <summary>
    /// Keeps its items in the order they were added.
    /// </summary>
    public sealed class Row : UiComponent
    {
        private readonly List<UiComponent> _items = new List<UiComponent>();

        public Row(Action afterUserAction)
        {
            AfterUserAction = afterUserAction;
        }

        public IReadOnlyList<UiComponent> Items => _items;

        public void Add(params UiComponent[] items)
        {
            foreach (var item in items)
            {
                item.AfterUserAction = AfterUserAction;
                _items.Add(item);
            }
        }

        public Row JustifyItemsCenter() => this;
        public Row JustifyItemsSpaceBetween() => this;

        public override string ToString() => string.Join(" | ", _items.Select((item, i) => i + ": " + item));
    }

    public sealed class Label : UiComponent
    {
        private LocStrFormatted _text;

        public Label(LocStrFormatted text)
        {
            _text = text;
        }

        public Label Value(LocStrFormatted text)
        {
            _text = text;
            return this;
        }

        public override string ToString() => "label \"" + _text + "\"";
    }
}

namespace Mafi.Unity.UiToolkit.Library
{
    public abstract class ButtonBase : UiComponent
    {
        internal Action ClickAction;

        public void Click()
        {
            ClickAction?.Invoke();
            UserActionDone();
        }
    }

    public static class ButtonExtensions
    {
        public static T OnClick<T>(this T button, Action action) where T : ButtonBase
        {
            button.ClickAction = action;
            return button;
        }
    }

    public sealed class ButtonText : ButtonBase
    {
        private readonly LocStrFormatted _text;

        public ButtonText(LocStrFormatted text)
        {
            _text = text;
        }

        public override string ToString() => "button \"" + _text + "\"";
    }

    public sealed class ButtonIcon : ButtonBase
    {
        private LocStrFormatted _tooltip;
        private bool _selected;

        /// <summary>
        /// The icon argument is ignored in this stub, so only the tooltip identifies the button.
        /// The game's icon button shows that icon.
        /// </summary>
        public ButtonIcon(string icon)
        {
        }

        public ButtonIcon Tooltip(LocStrFormatted tooltip)
        {
            _tooltip = tooltip;
            return this;
        }

        public ButtonIcon Toggleable() => this;

        public ButtonIcon Selected(bool selected)
        {
            _selected = selected;
            return this;
        }

        public override string ToString() => "icon \"" + _tooltip + "\"" + (_selected ? " selected" : "");
    }

    public sealed class Slider : UiComponent
    {
        private Action<float, float> _onValueChanged;
        private float _value;
        private float _min;
        private float _max;

        public Slider OnValueChanged(Action<float, float> action)
        {
            _onValueChanged = action;
            return this;
        }

        public Slider Value(float value, bool notify)
        {
            float old = _value;
            _value = value;
            if (notify)
            {
                _onValueChanged?.Invoke(old, value);
            }
            return this;
        }

        public Slider Range(float min, float max)
        {
            _min = min;
            _max = max;
            return this;
        }

        /// <summary>
        /// The user drags the slider. The value stays within the range.
        /// </summary>
        public void MoveTo(float value)
        {
            Value(Math.Clamp(value, _min, _max), true);
            UserActionDone();
        }

        public override string ToString() => "slider " + _value + " [" + _min + ".." + _max + "]";
    }

    public sealed class TextField : UiComponent
    {
        private Action<string> _onEditEnd;
        private string _text = "";
        private LocStrFormatted _placeholder;
        private bool _positiveIntegersOnly;
        private int _charLimit = int.MaxValue;

        public TextField PositiveIntegersOnly()
        {
            _positiveIntegersOnly = true;
            return this;
        }

        public TextField CharLimit(int limit)
        {
            _charLimit = limit;
            return this;
        }

        public TextField Placeholder(LocStrFormatted placeholder)
        {
            _placeholder = placeholder;
            return this;
        }

        public TextField OnEditEnd(Action<string> action)
        {
            _onEditEnd = action;
            return this;
        }

        public string GetText() => _text;

        public TextField Text(string text)
        {
            _text = text;
            return this;
        }

        /// <summary>
        /// The user types text and ends the edit. The field drops what its filters refuse.
        /// </summary>
        public void TypeAndEndEdit(string text)
        {
            if (_positiveIntegersOnly)
            {
                text = new string(text.Where(char.IsAsciiDigit).ToArray());
            }
            _text = text.Length > _charLimit ? text.Substring(0, _charLimit) : text;
            _onEditEnd?.Invoke(_text);
            UserActionDone();
        }

        public override string ToString() => "field \"" + _text + "\" (" + _placeholder + ")";
    }

    public sealed class Toggle : UiComponent
    {
        private Action<bool> _onValueChanged;
        private LocStrFormatted _label;
        private bool _value;

        public Toggle(bool value)
        {
            _value = value;
        }

        public void SetLabel(LocStrFormatted label)
        {
            _label = label;
        }

        public Toggle OnValueChanged(Action<bool> action)
        {
            _onValueChanged = action;
            return this;
        }

        public Toggle Value(bool value)
        {
            _value = value;
            return this;
        }

        /// <summary>
        /// The user flips the toggle.
        /// </summary>
        public void Flip()
        {
            _value = !_value;
            _onValueChanged?.Invoke(_value);
            UserActionDone();
        }

        public override string ToString() => "toggle \"" + _label + "\" " + (_value ? "on" : "off");
    }
}

namespace Mafi.Unity.Ui
{
    public sealed class UiContext
    {
        public UiContext(bool canCheat)
        {
            SandboxManager = new SandboxManager(canCheat);
        }

        public SandboxManager SandboxManager { get; }
    }
}

namespace Mafi.Unity.InputControl
{
    public sealed class AssignedBuildingsHighlighter
    {
    }

    public sealed class BuildingsAssigner
    {
    }
}

namespace Mafi.Unity.Ui.Vehicles
{
    public sealed class VehiclesManagementWindow
    {
        public sealed class Controller
        {
        }
    }
}

namespace Mafi.Unity.Ui.Inspectors
{
    public interface IEntityInspector
    {
        void Show(Entity entity);
    }
}

namespace Mafi.Unity.Ui.Library.Inspectors
{
    /// <summary>
    /// Keeps its panel rows and top-left displays in order. Its syncers run when an entity is shown
    /// and after each user action on its controls.
    /// </summary>
    public abstract class BaseStorageInspector<T> : IEntityInspector, ISyncersOwner where T : Entity
    {
        private readonly List<Action> _syncers = new List<Action>();
        private readonly List<Row> _panelRows = new List<Row>();

        protected BaseStorageInspector(
            UiContext context,
            VehicleBuffersRegistry vehicleBuffersRegistry,
            AssignedBuildingsHighlighter highlighter,
            BuildingsAssigner buildingsAssigner,
            TruckJobsFilterManager trucksJobFilter,
            VehiclesManagementWindow.Controller vehiclesMgmtController,
            TrainStationManager trainStationManager,
            NewInstanceOf<AssignedBuildingsHighlighter> trainStationHighlighter)
        {
            Context = context;
            TopLeftDisplays = new Row(Sync);
        }

        public UiContext Context { get; }
        public T Entity { get; private set; }
        public Row TopLeftDisplays { get; }
        public IReadOnlyList<Row> PanelRows => _panelRows;

        protected void AddPanelRow(Action<Row> configure, params UiComponent[] items)
        {
            var row = new Row(Sync);
            configure(row);
            row.Add(items);
            _panelRows.Add(row);
        }

        public void AddSyncer(Action sync) => _syncers.Add(sync);

        public void Show(Entity entity)
        {
            Entity = (T)entity;
            Sync();
        }

        private void Sync()
        {
            foreach (var sync in _syncers)
            {
                sync();
            }
        }
    }
}

namespace Mafi.Unity.Entities.Static
{
    /// <summary>
    /// Decides which inspector opens for an entity type. Each inspector is created once, with the
    /// game's services, and then shows whichever entity is opened.
    /// </summary>
    public sealed class InspectorsRegistry
    {
        private readonly Dictionary<Type, Type> _inspectorTypes = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, IEntityInspector> _inspectors = new Dictionary<Type, IEntityInspector>();
        private readonly object[] _services;

        public InspectorsRegistry(UiContext context)
        {
            _services = new object[]
            {
                context, new VehicleBuffersRegistry(), new AssignedBuildingsHighlighter(), new BuildingsAssigner(),
                new TruckJobsFilterManager(), new VehiclesManagementWindow.Controller(), new TrainStationManager(),
                new NewInstanceOf<AssignedBuildingsHighlighter>(),
            };
        }

        public void SetInspector(Type entityType, Type inspectorType)
        {
            _inspectorTypes[entityType] = inspectorType;
        }

        public IEntityInspector Open(Entity entity)
        {
            var inspectorType = _inspectorTypes[entity.GetType()];
            if (!_inspectors.TryGetValue(inspectorType, out var inspector))
            {
                inspector = (IEntityInspector)Activator.CreateInstance(inspectorType, _services);
                _inspectors[inspectorType] = inspector;
            }
            inspector.Show(entity);
            return inspector;
        }
    }
}
