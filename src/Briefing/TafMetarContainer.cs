using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Manages cached TAF and METAR.
	/// </summary>
	internal class TafMetarContainer
	{
        /// <summary>
        /// Cache of METARs by ICAO location.
        /// </summary>
        private Dictionary<IcaoEntity, Metar> metarCache;
        
        /// <summary>
        /// Cache of TAFs by ICAO location.
        /// </summary>
        private Dictionary<IcaoEntity, Taf> tafCache;
		
		/// <summary>
		/// The timer that refreshes the cache.
		/// </summary>
		private IndependentTimer refreshTimer;
		
		/// <summary>
		/// Occurs when the cached METAR have changed.
		/// </summary>
		public event EventHandler MetarCacheChanged;
		
		/// <summary>
		/// Occurs when the cached TAFs have changed.
		/// </summary>
		public event EventHandler TafCacheChanged;
		
		/// <summary>
		/// Occurs when new METARs have been added to the cache.
		/// </summary>
		public event EventHandler<MetarAddedEventArgs> MetarAdded;
		
		/// <summary>
		/// Occurs when new TAF have been added to the cache.
		/// </summary>
		public event EventHandler<TafAddedEventArgs> TafAdded;
		
		/// <summary>
		/// Last time we refreshed the cache.
		/// </summary>
		private DateTime lastRefreshTime = DateTime.UtcNow;
		

		/// <summary>
		/// Creates a new instance of the <see cref="TafMetarContainer"/> class.
		/// </summary>
		public TafMetarContainer()
		{
			metarCache = new Dictionary<IcaoEntity, Metar>();
			tafCache = new Dictionary<IcaoEntity, Taf>();
			
			// Setup the refresh timer
			refreshTimer = new IndependentTimer(TimeSpan.FromSeconds(60.0));
			refreshTimer.Tick += OnRefreshTimerTick;
			refreshTimer.Start();
		}


        /// <summary>
        /// Raises the <see cref="MetarAdded"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnMetarAdded(MetarAddedEventArgs e)
        {
            if (MetarAdded != null)
            {
              MetarAdded(this, e);
            }
        }
		
        
        /// <summary>
        /// Raises the <see cref="TafAdded"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnTafAdded(TafAddedEventArgs e)
        {
            if (TafAdded != null)
            {
              TafAdded(this, e);
            }
        }
        
        
        /// <summary>
        /// Merges the content of a package into the cache.
        /// </summary>
		/// <param name="package">Package that contains the information.</param>
		/// <param name="messageLog">Message log to log messages to.</param>
		public void Merge(TafMetarPackage package, MessageLog messageLog)
		{
            // Change events are raised once per merge after all updates, not once per report.
            bool tafChanged = false;
            bool metarChanged = false;
            
			// First remove that stuff that needs to be removed
			foreach(IcaoEntity entity in package.NullMetar)
			{
                Metar cachedMetar;
                if (metarCache.TryGetValue(entity, out cachedMetar) && cachedMetar != null)
                {
                    metarChanged = true;
                }
				// A null entry is kept on purpose. It marks a location known to have no report, as
				// opposed to one never fetched, and it is written back as NullMetar on save.
				metarCache[entity] = null;
			}
			foreach(IcaoEntity entity in package.NullTaf)
			{
                Taf cachedTaf;
                if (tafCache.TryGetValue(entity, out cachedTaf) && cachedTaf != null)
                {
                    tafChanged = true;
                }
				// As with METAR, a null TAF entry records "known to have none" and survives a
				// save.
				tafCache[entity] = null;
			}

			// Then update the rest
            Metar metarInCache;
			foreach(Metar metar in package.Metar)
			{
                if (metar.ShouldDiscard())
                {
                    continue;
                }
				// Only a strictly newer observation replaces the cached one. An equal or older
				// report is ignored, so a stale package cannot overwrite fresher data.
				if (!metarCache.TryGetValue(metar.Entity, out metarInCache) || metarInCache == null
                    || metarInCache.Observed < metar.Observed)
                {
                    metarChanged = true;
				    metarCache[metar.Entity] = metar;
                }
			}

            Taf tafInCache;
			foreach(Taf taf in package.Taf)
			{
                if (taf.ShouldDiscard())
                {
                    continue;
                }
				// TAFs are compared by forecast date, and only a strictly later one replaces the
				// cached entry.
				if (!tafCache.TryGetValue(taf.Entity, out tafInCache) || tafInCache == null
                    || tafInCache.ForecastDate < taf.ForecastDate)
                {
                    tafChanged = true;
				    tafCache[taf.Entity] = taf;
                }
			}

            // TafAdded and MetarAdded are never raised here; only the cache-changed events fire.
            if (tafChanged)
            {
			    OnTafCacheChanged(EventArgs.Empty);
            }

            if (metarChanged)
            {
			    OnMetarCacheChanged(EventArgs.Empty);
            }
		}

		/// <summary>
		/// Serializes the current state of the cache into a package.
		/// </summary>
		/// <returns>A serialized version of this cache.</returns>
		public TafMetarPackage SerializeToPackage()
		{
			TafMetarPackage package = new TafMetarPackage();
			
			foreach(KeyValuePair<IcaoEntity, Metar> kvp in metarCache)
			{
				if(kvp.Value == null)
				{
					package.NullMetar.Add(kvp.Key);
				}
				else
				{
					package.Metar.Add(kvp.Value);
				}
			}
			foreach(KeyValuePair<IcaoEntity, Taf> kvp in tafCache)
			{
				if(kvp.Value == null)
				{
					package.NullTaf.Add(kvp.Key);
				}
				else
				{
					package.Taf.Add(kvp.Value);
				}
			}
			
			return package;
		}
		
		/// <summary>
		/// Serializes the cache into a file.
		/// </summary>
		/// <param name="path">Path of the file to serialize into.</param>
		public void SerializeToFile(String path)
		{
			// FileMode.Create truncates an existing file. The package is built and written inside
			// the using block, so the file is left empty or partly written if serialization
			// throws.
			using(Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				TafMetarPackage package = SerializeToPackage();
				package.Serialize(stream);
			}
		}

		/// <summary>
		/// Invoked when the refresh timer expires.
		/// </summary>
		/// <param name="sender">The timer.</param>
		/// <param name="e">Event arguments.</param>
		private void OnRefreshTimerTick(object sender, EventArgs e)
		{
			// Refresh the cache every five minutes.
			if(DateTime.UtcNow > lastRefreshTime.AddMinutes(5.0))
			{
				lastRefreshTime = DateTime.UtcNow;
				RemoveStale();
			}
		}


        /// <summary>
        /// Removes the stale METAR and TAF from the cache.
        /// </summary>
        private void RemoveStale()
        {
            bool metarRemoved = false;
            
            // Keys are copied first because removing from a dictionary while enumerating it
            // throws.
            IcaoEntity[] locations = new IcaoEntity[metarCache.Count];
            metarCache.Keys.CopyTo(locations, 0);

            Metar cached;
            foreach (IcaoEntity loc in locations)
            {
                // Null placeholder entries are skipped, so "no report" markers stay until a merge
                // replaces them.
                if (metarCache.TryGetValue(loc, out cached) && cached != null
                    && cached.ShouldDiscard())
                {
                    // A stale report is removed outright, not set to null, so the location reads
                    // as never fetched afterwards.
                    metarCache.Remove(loc);
                    metarRemoved = true;
                }                
            }
            
            bool tafRemoved = false;
            
            locations = new IcaoEntity[tafCache.Count];
            tafCache.Keys.CopyTo(locations, 0);
            
            Taf cachedTaf;
            foreach (IcaoEntity loc in locations)
            {
                if (tafCache.TryGetValue(loc, out cachedTaf) && cachedTaf != null
                    && cachedTaf.ShouldDiscard())
                {
                    tafCache.Remove(loc);
                    tafRemoved = true;
                }
            }

            if (metarRemoved)
            {
                OnMetarCacheChanged(EventArgs.Empty);
            }
            
            if (tafRemoved)
            {
                OnTafCacheChanged(EventArgs.Empty);
            }
        }
		
		
        /// <summary>
        /// Enumerates all METAR in this cache. Null METAR are not
        /// enumerated.
        /// </summary>
        public IEnumerable<Metar> AllCachedMetars
        {
            get
            {
                foreach (KeyValuePair<IcaoEntity, Metar> kvp in metarCache)
                {
                    // In a two-step fashion to avoid the VS2005 compiler
                    // crashing.
                    KeyValuePair<IcaoEntity, Metar> pair1 = kvp;
                    // Null placeholders mark known-missing reports and are filtered out, so
                    // callers only see real reports.
                    if (pair1.Value != null)
                    {
                        KeyValuePair<IcaoEntity, Metar> pair2 = kvp;
                        yield return pair2.Value;
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Enumerates all TAFs in this cache. Null TAFs are not
        /// enumerated.
        /// </summary>
        public IEnumerable<Taf> AllCachedTafs
        {
            get
            {
                foreach (KeyValuePair<IcaoEntity, Taf> kvp in tafCache)
                {
                    // In a two-step fashion to avoid the VS2005 compiler
                    // crashing.
                    KeyValuePair<IcaoEntity, Taf> pair1 = kvp;
                    if (pair1.Value != null)
                    {
                        KeyValuePair<IcaoEntity, Taf> pair2 = kvp;
                        yield return pair2.Value;
                    }
                }
            }
        }


        /// <summary>
        /// Gets the currently cached TAF for the specified entity.
        /// </summary>
        /// <param name="entity">The entity to locate the cached
        /// TAF for.</param>
        /// <returns>The cached TAF, or null if not found.</returns>
        public Taf GetCachedTaf(IcaoEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            Taf taf;
            if (tafCache.TryGetValue(entity, out taf))
            {
                // This can return null for a location cached as having no TAF, which looks the
                // same as a location never fetched.
                return taf;
            }
            
            return null;
        }
        
        
        /// <summary>
        /// Gets the currently cached METAR for the specified entity.
        /// </summary>
        /// <param name="entity">The entity to locate the cached
        /// METAR for.</param>
        /// <returns>The cached METAR, or null if not found.</returns>
        public Metar GetCachedMetar(IcaoEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            Metar metar;
            if (metarCache.TryGetValue(entity, out metar))
            {
                // This returns null both for a known-missing METAR and for an uncached location;
                // callers cannot tell them apart here.
                return metar;
            }
            
            return null;
        }
        

        /// <summary>
        /// Raises the <see cref="TafCacheChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected void OnTafCacheChanged(EventArgs e)
        {
            if (TafCacheChanged != null)
            {
              TafCacheChanged(this, e);
            }
        }
        

        /// <summary>
        /// Raises the <see cref="MetarCacheChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected void OnMetarCacheChanged(EventArgs e)
        {
            if (MetarCacheChanged != null)
            {
              MetarCacheChanged(this, e);
            }
        }
	}

	/// <summary>
	/// Provides arguments for the <see cref="TafMetarContainer.MetarAdded"/> event.
	/// </summary>
	internal class MetarAddedEventArgs : EventArgs
	{
		/// <summary>
		/// METARs added to the cache.
		/// </summary>
		private IEnumerable<Metar> metar;
		
		/// <summary>
		/// Creates a new instance of the <see cref="MetarAddedEventArgs"/> class.
		/// </summary>
		/// <param name="metar">The added METARs.</param>
		public MetarAddedEventArgs(IEnumerable<Metar> metar)
		{
			this.metar = metar;
		}

		/// <summary>
		/// Gets the added METARs.
		/// </summary>
		public IEnumerable<Metar> Metar
		{
			get { return metar; }
		}
	}
	
	
	/// <summary>
	/// Provides arguments for the <see cref="TafMetarContainer.TafAdded"/> event.
	/// </summary>
	internal class TafAddedEventArgs : EventArgs
	{
		/// <summary>
		/// TAFs added to the cache.
		/// </summary>
		private IEnumerable<Taf> taf;
		
		/// <summary>
		/// Creates a new instance of the <see cref="TafAddedEventArgs"/> class.
		/// </summary>
		/// <param name="taf">The added TAFs.</param>
		public TafAddedEventArgs(IEnumerable<Taf> taf)
		{
			this.taf = taf;
		}

		/// <summary>
		/// Gets the added TAFs.
		/// </summary>
		public IEnumerable<Taf> Taf
		{
			get { return taf; }
		}
	}
}
