// Stand-in for the civil add-on's drawing settings: views onto the drawing's civil state (CivilState), so a
// setting is saved with the drawing.
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.Settings
{
    public class TreeOidWrapper
    {
        internal TreeOidWrapper(Database database)
        {
            Database = database;
        }

        internal Database Database { get; }

        internal CivilState State => CivilDrawing.State(Database);
    }

    public class SettingsAmbient : TreeOidWrapper
    {
        internal SettingsAmbient(Database database) : base(database)
        {
        }
    }

    public sealed class SettingsSurface : SettingsAmbient
    {
        internal SettingsSurface(Database database) : base(database)
        {
        }

        public SettingsSurfaceDefaults Defaults => new SettingsSurfaceDefaults(Database);
    }

    public sealed class SettingsSurfaceDefaults : TreeOidWrapper
    {
        internal SettingsSurfaceDefaults(Database database) : base(database)
        {
        }

        // Whether a new surface rebuilds itself when its data changes.
        public Property<bool> AutoRebuild => new Property<bool>(() => State._surfaceAutoRebuild, v => State.Write()._surfaceAutoRebuild = v);
    }

    public sealed class SettingsRoot
    {
        private readonly Database _database;

        internal SettingsRoot(Database database)
        {
            _database = database;
        }

        public SettingsDrawing DrawingSettings => new SettingsDrawing(_database);

        /// <summary>
        /// Only SettingsSurface is handled in this stub, and asking for any other settings type
        /// throws NotSupportedException. Civil 3D instead returns a settings object for each of its
        /// ambient settings types.
        /// </summary>
        public T GetSettings<T>() where T : SettingsAmbient =>
            typeof(T) == typeof(SettingsSurface) ? (T)(object)new SettingsSurface(_database) : throw new NotSupportedException(typeof(T).Name);
    }

    public sealed class SettingsDrawing : TreeOidWrapper
    {
        internal SettingsDrawing(Database database) : base(database)
        {
        }

        public SettingsUnitZone UnitZoneSettings => new SettingsUnitZone(Database);
    }

    public sealed class SettingsUnitZone : TreeOidWrapper
    {
        internal SettingsUnitZone(Database database) : base(database)
        {
        }

        // Drawing units per plotted unit; a drawing starts at 1.
        public double DrawingScale => State._drawingScale;

        public string CoordinateSystemCode
        {
            get => State._coordinateSystemCode;
            set => State.Write()._coordinateSystemCode = value ?? "";
        }
    }

    public sealed class Property<T>
    {
        private readonly Func<T> _get;
        private readonly Action<T> _set;

        internal Property(Func<T> get, Action<T> set)
        {
            _get = get;
            _set = set;
        }

        public T Value
        {
            get => _get();
            set => _set(value);
        }
    }
}
