using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Briefing
{
	
	/// <summary>
	/// Manages a collection of registered entities.
	/// </summary>
	/// <typeparam name="T">Type of the entity.</typeparam>
	/// <remarks>This class also provides change notifications in batch mode.
	/// Entities are registered in two groups: a permanent one and a temporary one.
	/// They may be registered in either, both or none collections.</remarks>
	internal class RegisteredEntityCollection<T>
	{
		
		/// <summary>
		/// Permanently registered entities.
		/// </summary>
		private List<T> permanentEntities;
		
		/// <summary>
		/// Temporarily registered entities.
		/// </summary>
		private List<T> temporaryEntities;
		
		/// <summary>
		/// The nesting level of <see cref="BeginChanges"/>
		/// and <see cref="EndChanges"/> calls.
		/// </summary>
		private int changeLevel;
		
		/// <summary>
		/// Added entities whose notification is still pending.
		/// </summary>
		private List<T> pendingEntitiesAdded;
		
		/// <summary>
		/// Occurs when one or more entities got registered into
		/// the system.
		/// </summary>
		public event EventHandler<EntitiesAddedEventArgs<T>> EntitiesAdded;
		
		
		
		/// <summary>
		/// Creates a new instance of the <see cref="RegisteredEntityCollection{T}"/>
		/// class.
		/// </summary>
		public RegisteredEntityCollection()
		{
			permanentEntities = new List<T>();
			temporaryEntities = new List<T>();
			pendingEntitiesAdded = new List<T>();
		}
		
		
		/// <summary>
		/// Gets a value indicating whether the collection has any
		/// registered entities.
		/// </summary>
		public bool HasEntities
		{
			get
			{
				// An entity that is in both lists still counts, because either list being
				// non-empty is enough.
				return permanentEntities.Count != 0 || temporaryEntities.Count != 0;
			}
		}
		
		
		/// <summary>
		/// Raises the <see cref="EntitiesAdded"/> event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnEntitiesAdded(EntitiesAddedEventArgs<T> e)
		{
			if(EntitiesAdded != null)
			{
				EntitiesAdded(this, e);
			}
		}
		
		
		/// <summary>
		/// Determines whether an entity is registered in
		/// <see cref="PermanentEntities"/>.
		/// </summary>
		/// <param name="entity">Entity to lookup.</param>
		/// <returns>True if the entity is registered in
		/// <see cref="PermanentEntities"/>, false otherwise.</returns>
		public bool IsEntityPermanentlyRegistered(T entity)
		{
			return permanentEntities.Contains(entity);
		}
		
		
		/// <summary>
		/// Determines whether an entity is temporarily registered.
		/// </summary>
		/// <param name="entity">Entity to lookup.</param>
		/// <returns>True if the entity is temporarily registered,
		/// false otherwise.</returns>
		public bool IsEntityTemporarilyRegistered(T entity)
		{
			return temporaryEntities.Contains(entity);
		}
		
		
		/// <summary>
		/// Determines whether an entity is registered in the manager.
		/// </summary>
		/// <param name="entity">Entity to lookup.</param>
		/// <returns>True if the entity is registered anywhere.</returns>
		public bool IsEntityRegistered(T entity)
		{
			return IsEntityPermanentlyRegistered(entity) || IsEntityTemporarilyRegistered(entity);
		}
		
		
		/// <summary>
		/// Registers all provided entities in the specified entities group.
		/// </summary>
		/// <param name="entities">Collection of entities.</param>
		public void SetPermanentEntities(IEnumerable<T> entities)
		{
			// New entities must be found before the permanent list is replaced, because an entity
			// that is only in the old permanent list counts as registered here and gets no notice.
			List<T> pending = new List<T>();
			foreach(T entity in entities)
			{
				if(!IsEntityRegistered(entity))
				{
					pending.Add(entity);
				}
			}
			
			permanentEntities.Clear();
			// The sequence is enumerated a second time here, so a lazy or one-shot enumerable may
			// give different items than the check above saw.
			permanentEntities.AddRange(entities);
			
			if(pending.Count != 0)
			{
				// Removals raise no event; only entities new to both lists are announced.
				NotifyEntitiesAdded(pending);
			}
		}
		
		
		/// <summary>
		/// Registers all provided entities in the specified entities group, provided
		/// they are not already registered.
		/// </summary>
		/// <param name="entities">Collection of entities.</param>
		public void SetTemporaryEntities(IEnumerable<T> entities)
		{
			// The check runs against both lists before the temporary list is cleared. Moving an
			// entity from temporary-only to permanent-only therefore raises no added event.
			List<T> pending = new List<T>();
			foreach(T entity in entities)
			{
				if(!IsEntityRegistered(entity))
				{
					pending.Add(entity);
				}
			}
			
			temporaryEntities.Clear();
			temporaryEntities.AddRange(entities);
			
			if(pending.Count != 0)
			{
				NotifyEntitiesAdded(pending);
			}
		}
		
		
		/// <summary>
		/// Registers an entity, if it's not already permanently registered.
		/// </summary>
		/// <param name="entity">The entity to register.</param>
		public void AddEntityPermanently(T entity)
		{
			if(IsEntityPermanentlyRegistered(entity))
			{
				return;
			}
			
			permanentEntities.Add(entity);
			
			// An entity that was already temporary was announced before, so only its move into the
			// permanent list is recorded.
			if(IsEntityTemporarilyRegistered(entity))
			{
				return;
			}
			
			NotifyEntityAdded(entity);
		}
		
		
		/// <summary>
		/// Begins a group of changes.
		/// </summary>
		/// <remarks>Call inside <c>try</c> blocks.</remarks>
		public void BeginChanges()
		{
			// Calls nest, and notices are held until the outermost EndChanges. Every BeginChanges
			// needs exactly one matching EndChanges, or pending notices are never raised.
			changeLevel++;
		}
		
		
		/// <summary>
		/// Ends a group of changes.
		/// </summary>
		/// <remarks>Call inside <c>finally</c> blocks.</remarks>
		public void EndChanges()
		{
			// An unmatched call drives the level below zero. After that no notice is ever flushed
			// and single notices are queued forever.
			changeLevel--;
			
			if(changeLevel == 0 && pendingEntitiesAdded.Count != 0)
			{
				// The pending list is copied and cleared before the event runs, so a handler that
				// registers more entities starts a fresh batch instead of changing the one being
				// delivered.
				T[] toNotify = pendingEntitiesAdded.ToArray();
				pendingEntitiesAdded.Clear();
				
				OnEntitiesAdded(new EntitiesAddedEventArgs<T>(toNotify));
			}
		}
		
		
		/// <summary>
		/// Fires an event for a single entity.
		/// </summary>
		/// <param name="entity">Entity added.</param>
		private void NotifyEntityAdded(T entity)
		{
			if(changeLevel == 0)
			{
				// Outside a batch each added entity raises its own event with a one-element array.
				OnEntitiesAdded(new EntitiesAddedEventArgs<T>(new T[] {entity}));
			}
			else
			{
				pendingEntitiesAdded.Add(entity);
			}
		}
		
		
		/// <summary>
		/// Fires an event for many entities.
		/// </summary>
		/// <param name="entities">Entities added.</param>
		private void NotifyEntitiesAdded(List<T> entities)
		{
			if(changeLevel == 0)
			{
				// The caller's list is handed to the event as it is, not copied.
				OnEntitiesAdded(new EntitiesAddedEventArgs<T>(entities));
			}
			else
			{
				pendingEntitiesAdded.AddRange(entities);
			}
		}
		
		
		/// <summary>
		/// Enumerates all permanently registered entities.
		/// </summary>
		public IEnumerable<T> PermanentEntities
		{
			get
			{
				foreach(T entity in permanentEntities)
				{
					yield return entity;
				}
			}
		}

		
		/// <summary>
		/// Enumerates all registered entities.
		/// </summary>
		public IEnumerable<T> AllRegisteredEntities
		{
			get
			{
				foreach(T entity in permanentEntities)
				{
					yield return entity;
				}
				
				foreach(T entity in temporaryEntities)
				{
					// An entity in both lists is yielded once, in its permanent position. Each
					// check is a linear search, so this is quadratic in list size.
					if(!permanentEntities.Contains(entity))
					{
						// No duplicates.
						yield return entity;
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// Provides arguments for the
	/// <see cref="RegisteredEntityCollection{T}.EntitiesAdded"/>
	/// event.
	/// </summary>
	/// <typeparam name="T">Specifies entity type.</typeparam>
	internal class EntitiesAddedEventArgs<T> : EventArgs
	{
		
		/// <summary>
		/// Entities that were added to the collection.
		/// </summary>
		private IEnumerable<T> entities;
		
		
		/// <summary>
		/// Creates a new instance of the <see cref="EntitiesAddedEventArgs{T}"/>
		/// class.
		/// </summary>
		/// <param name="entities">Entities that were added.</param>
		public EntitiesAddedEventArgs(IEnumerable<T> entities)
		{
			this.entities = entities;
		}
		
		
		/// <summary>
		/// Gets entities that were added.
		/// </summary>
		public IEnumerable<T> Entities
		{
			get
			{
				return entities;
			}
		}
	}
}
