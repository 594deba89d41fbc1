// Stand-in for the COM type library ioloToolsTypeLib: the undo manager and its snapshots. The
// library keeps them in an embedded database (the engine DLL Init names); here they are kept in
// the data folder Init names, in UndoSnapshots.xml, one element per snapshot (ID, time, name).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ioloToolsTypeLib
{
    public interface IUndoSnapshot
    {
        DateTime Timestamp { get; }
        int ID { get; }
    }

    public interface IEnumSnapshot
    {
        /// <summary>Moves to the next snapshot; false after the last.</summary>
        bool Next(ref IUndoSnapshot snapshot);
    }

    public class UndoManagerClass
    {
        private SnapshotStore _store;

        public void Init(string databaseEngine, string dataFolder)
        {
            _store = new SnapshotStore(Path.Combine(dataFolder, "UndoSnapshots.xml"));
        }

        public void EnumSnapshots(int flags, out IEnumSnapshot snapshots)
        {
            snapshots = new SnapshotEnumerator(_store.All().ToList());
        }

        public IUndoSnapshot NewSnapshot(string name)
        {
            return _store.Add(name);
        }
    }

    internal class UndoSnapshot : IUndoSnapshot
    {
        public DateTime Timestamp { get; set; }
        public int ID { get; set; }
        public SnapshotStore Store { get; set; }
    }

    internal class SnapshotEnumerator : IEnumSnapshot
    {
        private readonly Queue<IUndoSnapshot> _snapshots;

        public SnapshotEnumerator(IEnumerable<IUndoSnapshot> snapshots)
        {
            _snapshots = new Queue<IUndoSnapshot>(snapshots);
        }

        public bool Next(ref IUndoSnapshot snapshot)
        {
            if (_snapshots.Count == 0)
            {
                return false;
            }
            snapshot = _snapshots.Dequeue();
            return true;
        }
    }

    internal class SnapshotStore
    {
        private static readonly object Sync = new object();
        private readonly string _file;

        public SnapshotStore(string file)
        {
            _file = file;
        }

        public IEnumerable<IUndoSnapshot> All()
        {
            return Load().Elements("snapshot").Select(e => (IUndoSnapshot)new UndoSnapshot
            {
                ID = (int)e.Attribute("id"),
                Timestamp = DateTime.Parse((string)e.Attribute("time"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                Store = this
            });
        }

        public IUndoSnapshot Add(string name)
        {
            lock (Sync)
            {
                XElement root = Load();
                int id = root.Elements("snapshot").Select(e => (int)e.Attribute("id")).DefaultIfEmpty(0).Max() + 1;
                var snapshot = new UndoSnapshot { ID = id, Timestamp = DateTime.Now, Store = this };
                root.Add(new XElement("snapshot", new XAttribute("id", id),
                    new XAttribute("time", snapshot.Timestamp.ToString("o", CultureInfo.InvariantCulture)), new XAttribute("name", name ?? string.Empty)));
                root.Save(_file);
                return snapshot;
            }
        }

        public void Remove(int id)
        {
            lock (Sync)
            {
                XElement root = Load();
                root.Elements("snapshot").Where(e => (int)e.Attribute("id") == id).Remove();
                root.Save(_file);
            }
        }

        private XElement Load()
        {
            return File.Exists(_file) ? XElement.Load(_file) : new XElement("snapshots");
        }
    }
}
