// Stands in for the entity managers of the outside Garvelix.Aviation library: the common part of
// the aerodrome, radio aid, airspace, geography... managers, written from their callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Holds entities of one kind, loaded in packages (from charts) or added one by one, and finds
	/// them by position.
	/// </summary>
	public class EntityManager<T> : IEnumerable<T> where T : Entity
	{
		/// <summary>Taken while the contents are read or changed.</summary>
		public readonly object sync = new object();

		List<EntityPackage<T>> packages = new List<EntityPackage<T>>();
		List<T> looseItems = new List<T>();

		/// <summary>Raised after packages or items are added or removed.</summary>
		public event EventHandler EntitiesChanged;

		public virtual void AddPackage(EntityPackage<T> package)
		{
			lock (sync)
				packages.Add(package);
			OnEntitiesChanged();
		}

		public virtual void RemovePackage(EntityPackage<T> package)
		{
			bool removed;
			lock (sync)
				removed = packages.Remove(package);
			if (removed)
				OnEntitiesChanged();
		}

		public void AddLooseItems(T[] items)
		{
			lock (sync)
				looseItems.AddRange(items);
			OnEntitiesChanged();
		}

		public void RemoveLooseItems(T[] items)
		{
			lock (sync)
				foreach (T item in items)
					looseItems.Remove(item);
			OnEntitiesChanged();
		}

		protected virtual void OnEntitiesChanged()
		{
			EventHandler handler = EntitiesChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>A copy of the current contents, packages first.</summary>
		protected List<T> GetSnapshot()
		{
			List<T> all = new List<T>();
			lock (sync)
			{
				foreach (EntityPackage<T> package in packages)
					all.AddRange(package.Entities);
				all.AddRange(looseItems);
			}
			return all;
		}

		/// <summary>How many entities the manager holds.</summary>
		public int Count
		{
			get
			{
				int count = 0;
				lock (sync)
				{
					foreach (EntityPackage<T> package in packages)
						count += package.Entities.Count;
					count += looseItems.Count;
				}
				return count;
			}
		}

		/// <summary>A copy of the current contents.</summary>
		public T[] ToArray()
		{
			return GetSnapshot().ToArray();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return GetSnapshot().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// The entities whose position lies within the radius (nautical miles), nearest first.
		/// </summary>
		public IEnumerable<T> FindWithin(EarthPosition position, double radius)
		{
			List<KeyValuePair<double, T>> found = new List<KeyValuePair<double, T>>();
			if (!EarthPosition.IsValid(position))
				return new List<T>();
			foreach (T entity in GetSnapshot())
			{
				EarthPosition p = entity.Position;
				if (!EarthPosition.IsValid(p))
					continue;
				double distance = GreatCircle.CalculateDistance(position, p);
				if (distance <= radius)
					found.Add(new KeyValuePair<double, T>(distance, entity));
			}
			// OrderBy is a stable sort: entities at equal distances keep their order.
			return found.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value).ToList();
		}

		/// <summary>The nearest entity within the radius (nautical miles), or null.</summary>
		public T FindNearest(EarthPosition position, double radius)
		{
			foreach (T entity in FindWithin(position, radius))
				return entity;
			return null;
		}

		/// <summary>Distance, in nautical miles, within which an entity counts as at a position.</summary>
		internal const double AtDistance = 0.01;

		/// <summary>The entity at the position (within <see cref="AtDistance"/>), or null.</summary>
		public T FindAt(EarthPosition position)
		{
			return FindNearest(position, AtDistance);
		}
	}
}
