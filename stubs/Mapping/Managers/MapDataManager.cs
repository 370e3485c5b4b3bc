// Stand-in for Garvelix.Mapping.Managers.MapDataManager (outside library): the sources of
// entities drawn on the map, with change notification batched by BeginChanges/EndChanges.
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
    public class MapDataManager
    {
        private readonly List<Func<IEnumerable<Entity>>> sources = new List<Func<IEnumerable<Entity>>>();
        private int changeDepth;
        private bool changedWhileBatched;

        /// <summary>Raised when the map data changes (once per outermost Begin/EndChanges pair).</summary>
        public event EventHandler MappedEntitiesChanged;

        /// <summary>Adds a source of entities (for example a manager's current contents).</summary>
        public void AddSource(Func<IEnumerable<Entity>> source)
        {
            lock (this.sources) this.sources.Add(source);
            this.NotifyChanged();
        }

        public IEnumerable<Entity> GetEntities()
        {
            Func<IEnumerable<Entity>>[] copy;
            lock (this.sources) copy = this.sources.ToArray();
            foreach (Func<IEnumerable<Entity>> source in copy)
            {
                IEnumerable<Entity> entities = source();
                if (entities == null) continue;
                foreach (Entity e in entities) yield return e;
            }
        }

        public void BeginChanges()
        {
            this.changeDepth++;
        }

        public void EndChanges()
        {
            if (this.changeDepth > 0 && --this.changeDepth == 0 && this.changedWhileBatched)
            {
                this.changedWhileBatched = false;
                this.OnChanged();
            }
        }

        /// <summary>Tells the map that data changed; held back while changes are batched.</summary>
        public void NotifyChanged()
        {
            if (this.changeDepth > 0) this.changedWhileBatched = true;
            else this.OnChanged();
        }

        protected virtual void OnChanged()
        {
            EventHandler handler = this.MappedEntitiesChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
