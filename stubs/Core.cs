// Stand-in for the game's core API, which is not here: only the members that the mod calls, plus
// what the host needs to build a world, load the mod and save.
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Prototypes;
using Mafi.Serialization;
using Mafi.Unity.Entities.Static;

namespace Mafi
{
    public static class Log
    {
        public static void Info(string message) => Console.WriteLine("[Info] " + message);
        public static void Warning(string message) => Console.WriteLine("[Warning] " + message);
        public static void Error(string message) => Console.WriteLine("[Error] " + message);
    }

    public readonly record struct Quantity(int Value)
    {
        public static readonly Quantity MaxValue = new Quantity(int.MaxValue);
    }

    /// <summary>
    /// The result of a lookup that may find nothing.
    /// </summary>
    public readonly record struct Option<T>(T Value) where T : class
    {
        public bool HasValue => Value != null;
    }

    /// <summary>
    /// Asks the game for a new instance of T. The mod only hands it on.
    /// </summary>
    public sealed class NewInstanceOf<T>
    {
    }
}

namespace Mafi.Localization
{
    public readonly record struct LocStrFormatted(string Value)
    {
        public override string ToString() => Value ?? "";
    }
}

namespace Mafi.Core
{
    public readonly record struct EntityId(int Value);

    public sealed class SandboxManager
    {
        public SandboxManager(bool canCheat)
        {
            CanCheat = canCheat;
        }

        public bool CanCheat { get; }
    }
}

namespace Mafi.Core.Prototypes
{
    public abstract class Proto
    {
        public readonly record struct ID(string Value);

        protected Proto(string id)
        {
            Id = new ID(id);
        }

        public ID Id { get; }
    }

    public sealed class ProtosDb
    {
        private readonly Dictionary<Proto.ID, Proto> _protos = new Dictionary<Proto.ID, Proto>();

        public T Add<T>(T proto) where T : Proto
        {
            _protos.Add(proto.Id, proto);
            return proto;
        }

        public bool TryGetProto<T>(Proto.ID id, out T proto) where T : Proto
        {
            proto = _protos.GetValueOrDefault(id) as T;
            return proto != null;
        }
    }
}

namespace Mafi.Core.Products
{
    public sealed class ProductProto : Proto
    {
        public ProductProto(string id, string productType) : base(id)
        {
            ProductType = productType;
        }

        public string ProductType { get; }
    }
}

namespace Mafi.Core.Entities
{
    public abstract class Entity
    {
        protected Entity(EntityId id)
        {
            Id = id;
        }

        public EntityId Id { get; }
    }

    public interface IEntitiesManager
    {
        Option<Entity> GetEntity(EntityId id);

        bool TryGetEntity<T>(EntityId id, out T entity) where T : Entity;

        IEnumerable<T> GetAllEntitiesOfType<T>() where T : Entity;
    }

    public sealed class EntitiesManager : IEntitiesManager
    {
        private readonly Dictionary<EntityId, Entity> _entities = new Dictionary<EntityId, Entity>();

        public T Add<T>(T entity) where T : Entity
        {
            _entities.Add(entity.Id, entity);
            return entity;
        }

        public Option<Entity> GetEntity(EntityId id) => new Option<Entity>(_entities.GetValueOrDefault(id));

        public bool TryGetEntity<T>(EntityId id, out T entity) where T : Entity
        {
            entity = _entities.GetValueOrDefault(id) as T;
            return entity != null;
        }

        public IEnumerable<T> GetAllEntitiesOfType<T>() where T : Entity => _entities.Values.OfType<T>();
    }
}

namespace Mafi.Core.Entities.Static
{
    public enum ConstructionState
    {
        InConstruction,
        Constructed,
    }

    public abstract class StaticEntityProto : Proto
    {
        public new readonly record struct ID(string Value);

        protected StaticEntityProto(string id) : base(id)
        {
        }
    }
}

namespace Mafi.Core.Entities.Static.Layout
{
    public abstract class LayoutEntity : Entity
    {
        protected LayoutEntity(EntityId id) : base(id)
        {
        }

        /// <summary>
        /// A fixed value in this stub: every entity is Constructed from the start, while in the
        /// game a building begins under construction.
        /// </summary>
        public Mafi.Core.Entities.Static.ConstructionState ConstructionState { get; } =
            Mafi.Core.Entities.Static.ConstructionState.Constructed;
    }
}

namespace Mafi.Core.Syncers
{
    public interface ISyncersOwner
    {
        void AddSyncer(Action sync);
    }

    public static class SyncerExtensions
    {
        public static Syncer<T> Observe<T>(this ISyncersOwner owner, Func<T> getter)
        {
            var syncer = new Syncer<T>(getter);
            owner.AddSyncer(syncer.Sync);
            return syncer;
        }
    }

    /// <summary>
    /// Reads its value on each sync and calls its action when the value has changed.
    /// </summary>
    public sealed class Syncer<T>
    {
        private readonly Func<T> _getter;
        private Action<T> _action;
        private bool _hasValue;
        private T _last;

        internal Syncer(Func<T> getter)
        {
            _getter = getter;
        }

        public void Do(Action<T> action)
        {
            _action = action;
        }

        internal void Sync()
        {
            T value = _getter();
            if (_hasValue && EqualityComparer<T>.Default.Equals(value, _last))
            {
                return;
            }
            _hasValue = true;
            _last = value;
            _action?.Invoke(value);
        }
    }
}

namespace Mafi.Serialization
{
    /// <summary>
    /// The current game's name and saves folder. Save tells whoever listens that the game saves.
    /// </summary>
    public sealed class SaveManager
    {
        public SaveManager(string gameName, string savesFolder)
        {
            GameName = gameName;
            SavesFolder = savesFolder;
        }

        public string GameName { get; }
        public string SavesFolder { get; }

        public event Action GameSaved;

        /// <summary>
        /// In this stub, Save only raises GameSaved and writes no file, unlike the game, whose save
        /// writes a save file to disk.
        /// </summary>
        public void Save() => GameSaved?.Invoke();
    }
}

namespace Mafi.Core.Mods
{
    /// <summary>
    /// What the game hands a mod once its world is there.
    /// </summary>
    public sealed class ModContext
    {
        public IEntitiesManager EntitiesManager { get; init; }
        public ProtosDb ProtosDb { get; init; }
        public SaveManager SaveManager { get; init; }
        public InspectorsRegistry Inspectors { get; init; }
    }

    /// <summary>
    /// The game calls Initialize on each loaded mod.
    /// </summary>
    public interface IMod
    {
        void Initialize(ModContext context);
    }
}
