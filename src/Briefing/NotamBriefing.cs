/*
 * Holds a finished NOTAM briefing as headed groups of NOTAMs plus a list of planning warnings, and
 * appends new warnings to that list. One method puts every applicable FIR that the download
 * manager has marked unsupported into a single yellow warning. The other maps each displayed NOTAM
 * back to the downloaded FIR package that holds it, and warns once for each such package that is
 * old enough to count as stale. Both append to the list passed in at construction, so a caller
 * holding that list sees the added warnings.
 */
using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Planning;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	internal class NotamBriefing
	{
		private List<NotamBriefingCategory> categories;
		private List<PlanningWarning> warnings;

		public NotamBriefing (List<NotamBriefingCategory> categories, List<PlanningWarning> warnings)
		{
			this.categories = categories;
			this.warnings = warnings;
		}

		public List<NotamBriefingCategory> Categories
		{
			get { return categories; }
		}

		public List<PlanningWarning> Warnings
		{
			get { return warnings; }
		}

		/// <summary>
		/// Builds text such as "A, B" from the current culture's list separator plus a space; null
		/// means no unsupported FIR was found, in which case no warning is added.
		/// </summary>
		public void PopulateUnsupportedFirWarnings (NotamDownloadManager notamDownloadManager, IList<IcaoEntity> applicableFirs)
		{
			string noDownloadFirList = null;

			foreach (IcaoEntity fir in applicableFirs)
			{
				if (notamDownloadManager.IsNotamBriefingUnsupported (fir))
				{
					if (noDownloadFirList == null)
					{
						noDownloadFirList = fir.Identifier;
					} else {
						noDownloadFirList = noDownloadFirList + System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator + " " + fir.Identifier;
					}
				}
			}

			if (noDownloadFirList != null)
				Warnings.Add (new PlanningWarning (Guid.NewGuid (), string.Format (LanguageStrings.NoticeNOTAMDownloadNotSupportedPermanent, noDownloadFirList), PelroZoColorTable.YellowPlanningWarningColors));
		}

		public void PopulateBriefingAgeWarnings (NotamManager notamManager, AirspaceManager airspaceManager)
		{
			// Index from NOTAM to the package that contains it; a NOTAM found in several packages
			// maps to the last one enumerated.
			Dictionary<Notam, FirBriefing> notamToFirBriefing = new Dictionary<Notam, FirBriefing> ();
			foreach (FirBriefing firBriefing in notamManager.GetPackages ())
			{
				foreach (Notam notam in firBriefing.Notams)
					notamToFirBriefing [notam] = firBriefing;
			}

			// Used as a set, so each package is warned about at most once however many of its
			// NOTAMs appear; NOTAMs found in no package are skipped.
			Dictionary<FirBriefing, bool> staleAgeWarnings = new Dictionary<FirBriefing, bool> ();
			foreach (NotamBriefingCategory category in this.Categories)
			{
				foreach (Notam notam in category.Notams)
				{
					FirBriefing firBriefing;
					if (notamToFirBriefing.TryGetValue (notam, out firBriefing))
					{
						if (!staleAgeWarnings.ContainsKey (firBriefing))
						{
							staleAgeWarnings [firBriefing] = true;
						}
					}
				}
			}

			foreach (FirBriefing firBriefing in staleAgeWarnings.Keys)
			{
				// Age is now (UTC) minus ValidAt; a package valid 45 minutes ago gives 45 minutes,
				// which meets the 30-minute stale threshold.
				TimeSpan briefingAge = DateTime.UtcNow - firBriefing.ValidAt;
				if (NotamDownloadManager.ShouldWarnAboutStaleBriefing (briefingAge))
				{
					string fir = GetFirDescription (airspaceManager, firBriefing.Fir);
					string age = FormattingOptions.Default.FormatTimeSpan (briefingAge);
					this.Warnings.Add (new PlanningWarning (Guid.NewGuid (), string.Format (LanguageStrings.NoticeNOTAMDownloadNotSupportedTemporaryOld, fir, age)));
				}
			}
		}

		/// <summary>
		/// Returns the name of the first FIR airspace with a matching identifier, or the bare
		/// identifier when none matches.
		/// </summary>
		private static string GetFirDescription (AirspaceManager airspaceManager, IcaoEntity fir)
		{
			foreach (AirspaceEntity entity in airspaceManager)
			{
				if (entity.Type == AirspaceType.Fir && entity.Identifier == fir.Identifier)
					return entity.Name;
			}
			return fir.Identifier;
		}

		/// <summary>
		/// True as soon as any listed FIR claims the NOTAM; an empty list gives false.
		/// </summary>
		public static bool NotamBelongsToFir (IList<IcaoEntity> firs, Notam notam)
		{
			foreach (IcaoEntity fir in firs)
			{
				if (notam.BelongsToFir (fir)) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// One headed group of NOTAMs; the list is stored by reference as given.
	/// </summary>
	internal class NotamBriefingCategory
	{
		private string heading;
		private List<Notam> notams;

		public NotamBriefingCategory (string heading, List<Notam> notams)
		{
			this.heading = heading;
			this.notams = notams;
		}

		public string Heading
		{
			get { return heading; }
		}

		public List<Notam> Notams 
		{
			get { return notams; }
		}
	}
}
