using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.PelroZo.Drawing;
using System.Runtime.CompilerServices;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The RegionalGeographyLoader class reads geography (.SKG, .SHAPES.SKG),
	/// point geography (.POINTS.SKG) and towns (.SELECTIVE.TOWNS) from packs, and
	/// constructs GeographyEntity, PointGeography, and Town entities respectively.
	/// <seealso cref="SelectiveGeographyLoader"/>
	/// </summary>
	/// <remarks>
	/// RegionalGeographyLoader basically emits geography objects,
	/// SelectiveGeographyLoader picks those up and ties them into our
	/// managers.
	/// 
	/// The object is instantiated and a background load is thereafter triggered by
	/// SelectiveGeographyLoader.  The object does its work, and then notifies
	/// SelectiveGeographyLoader of complete status.  If a load is triggered after
	/// a load is already in progress, the current load is first cancelled before
	/// the new one is instantiated (SelectiveGeographyLoader sees to cancellation
	/// and removal of entries created by previous loads).
	/// 
	/// Only files whose names allow loading at the requested scale and within the
	/// clipping region are read, and their contents are clipped to that region.
	/// 
	/// At scales of 1:350,000 and smaller, line geography is simplified to about
	/// the distance covered by one pixel at that scale.
	/// </remarks>
	internal class RegionalGeographyLoader
	{
		EarthClippingRegion clippingRegion;
		string[] chartFiles;
		float scale;
		float lineComplexity;

		/// <summary>
		/// Volatile because Cancel is called from the UI thread while the worker reads this flag
		/// between files.
		/// </summary>
		volatile bool cancelled;
		static volatile int counter;

		public event EventHandler<GeographyEntityEventArgs> FinishedLoading;
		
		/// <summary>
		/// Initializes a new instance
		/// </summary>
		public RegionalGeographyLoader (EarthClippingRegion clippingRegion,
			string[] chartFiles, float scale)
		{
			if (clippingRegion == null)
				throw new ArgumentNullException ("clippingRegion");

			this.clippingRegion = clippingRegion;
			this.chartFiles = chartFiles;
			this.scale = scale;

			// lineComplexity is the ground distance across one pixel diagonal at the requested
			// scale; the 800x600 bounds only set where the centre point lands.
			if (scale >= 350000)
			{
				MercatorProjection projection = new MercatorProjection (
					ScaledRendering.DotsPerInch);
				projection.ClientBounds = new RectangleF (0, 0, 800, 600);
				projection.CentrePoint = new EarthPosition (
					(clippingRegion.FurthestWest + clippingRegion.FurthestEast) / 2,
					(clippingRegion.FurthestSouth + clippingRegion.FurthestNorth) / 2);
				projection.Scale = scale;
				this.lineComplexity = (float) GreatCircle.CalculateDistance (
					projection.LocalToWorld (new PointF (0, 0)),
					projection.LocalToWorld (new PointF (1, 1)));
			}
			else
				this.lineComplexity = Single.NaN;
		}

		protected virtual void OnFinishedLoading (GeographyEntityEventArgs e)
		{
			if (FinishedLoading != null)
				FinishedLoading (this, e);
		}

		public void Cancel ()
		{
			this.cancelled = true;
		}

		public void Go ()
		{
			counter ++;
			PerformLoad ();

			// Each load builds large entity sets, and a superseded set only becomes collectable
			// once the next push removes it.
			GC.Collect ();
		}

		void PerformLoad ()
		{
			List<EntityPackage<GeographyEntity>> geo
				= new List<EntityPackage<GeographyEntity>> ();
			List<EntityPackage<PointGeography>> pointGeo
				= new List<EntityPackage<PointGeography>> ();
			List<EntityPackage<Town>> towns
				= new List<EntityPackage<Town>> ();

			foreach (string chartFile in chartFiles)
			{
				try
				{
					using (Stream stream = FileSystem.OpenReadStream (chartFile))
					{
						if (stream != null)
							LoadFromChart (chartFile, this.scale, this.lineComplexity,
								stream, geo, pointGeo, towns);
					}
				}
				catch (EndOfStreamException)
				{
				}
				catch (FileNotFoundException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
				catch (IOException)
				{
				}
				catch (Exception e)
				{
					CrashReporter.LogException (e, "Selectively Loading Charts" +
						" from " + chartFile);
				}

				// A cancelled load raises no FinishedLoading, so partial results are discarded.
				if (cancelled)
					// Shortcircuit loading in any way, return now.
					return;
			}

			OnFinishedLoading (new GeographyEntityEventArgs (
				geo, pointGeo, towns));
		}

		/// <summary>
		/// To be called when loading from a specific chart.  The headers are read
		/// from the stream first; nothing is loaded if there are none.
		/// 
		/// Both geography lists and towns are assumed not to be null, and are
		/// modified upon return to contain the loaded data from this chart,
		/// possibly unchanged if nothing is loaded from this chart.
		/// </summary>
		private void LoadFromChart (string chartFile, float scale,
			float lineComplexity, Stream stream,
			List<EntityPackage<GeographyEntity>> geography,
			List<EntityPackage<PointGeography>> pointGeography,
			List<EntityPackage<Town>> towns)
		{
			if (clippingRegion == null)
				throw new ArgumentNullException ("clippingRegion");

			SkyDataHeaders headers
				= SkyDataManager.ReadHeadersOrNullFromStream (chartFile, stream);

			if (headers != null)
			{
				// Packed files are read in stream order from the same stream the headers were read
				// from, which is why headers come first.
				foreach (SkyDataPackedFile file in SkyDataManager.ReadFilesFromStream
					(stream, null))
				{
					if (SelectiveGeographyLoader.CanBeLoadedSelectively (file.Filename)
						&& SelectiveGeographyLoader.ShouldSelectivelyLoadAtScale
						(file.Filename, scale, clippingRegion))
						LoadFromPackedFile (stream, file, lineComplexity, geography,
							pointGeography, towns);

					if (cancelled)
						return;
				}
			}
		}

		private void LoadFromPackedFile (Stream chartStream,
			SkyDataPackedFile packedFile, float lineComplexity,
			List<EntityPackage<GeographyEntity>> geography,
			List<EntityPackage<PointGeography>> pointGeography,
			List<EntityPackage<Town>> towns)
		{
			using (Stream stream = SkyDataManager.ReadFileFromStream
				(chartStream, packedFile, PackedFileStreamType.Binary))
			{
				if (packedFile.Filename.EndsWith (".POINTS.SKG",
					StringComparison.InvariantCultureIgnoreCase))
				{
					EntityPackage<PointGeography> pointGeo =
						PointGeographyLoader.ReadBinaryGeography (packedFile.Filename, stream,
						clippingRegion);
					if (pointGeo != null)
						pointGeography.Add (pointGeo);
				}
				else if (packedFile.Filename.EndsWith (".SHAPES.SKG",
					StringComparison.InvariantCultureIgnoreCase))
				{
					// Files carrying a coordinate control tell the shape loader to apply it.
					bool shouldLimitControl = packedFile.Filename.IndexOf (".c(",
						StringComparison.InvariantCultureIgnoreCase) != -1;
					EntityPackage<GeographyEntity> geo =
						ShapeGeographyLoader.ReadBinaryGeography (packedFile.Filename, stream,
						clippingRegion, lineComplexity, shouldLimitControl);
					if (geo != null)
						geography.Add (geo);
				}
				else if (packedFile.Filename.EndsWith (".SELECTIVE.TOWNS",
					StringComparison.InvariantCultureIgnoreCase))
				{
					// Reads from the packed file's own stream.
					EntityPackage<Town> town = TownLoader.LoadTowns (stream);
					if (town != null)
						towns.Add (town);
				}
				else
				{
					EntityPackage<GeographyEntity> geo =
						SkgLoader.LoadGeography (packedFile.Filename, stream,
						clippingRegion, lineComplexity);
					if (geo != null)
						geography.Add (geo);
				}
			}
		}
	}

	internal class GeographyEntityEventArgs : EventArgs
	{
		List<EntityPackage<GeographyEntity>> geography;
		List<EntityPackage<PointGeography>> pointGeography;
		List<EntityPackage<Town>> towns;

		internal GeographyEntityEventArgs (List<EntityPackage<GeographyEntity>>
			geography, List<EntityPackage<PointGeography>> pointGeography,
			List<EntityPackage<Town>> towns)
		{
			this.geography = geography;
			this.pointGeography = pointGeography;
			this.towns = towns;
		}

		public List<EntityPackage<GeographyEntity>> Geography
		{
			get { return geography; }
		}

		public List<EntityPackage<PointGeography>> PointGeography
		{
			get { return pointGeography; }
		}

		public List<EntityPackage<Town>> Towns
		{
			get { return towns; }
		}
	}
}
