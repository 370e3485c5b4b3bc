/*
 * Keeps a list of registered aerodromes and fetches their plate listings from the plate server
 * through a ConnectivityQueue, merging each parsed reply into the inherited plate store with
 * MergeResults. A search job is enqueued when requested directly, when an aerodrome is added, at
 * the end of a bulk change, or from a one-minute timer that searches at most every fifteen
 * minutes. The automatic paths send only aerodromes whose results are missing or more than a day
 * old. Replies arrive on DownloadFinished handlers, which parse the XML (decompressing country
 * replies first) and report through events. Corrupt data becomes a logged warning rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;
using System.Globalization;

namespace Garvelix.PelroZo.Briefing
{
    class PlateDownloadManager : AirfieldPlateContainer
    {
        /// <summary>
        /// Shared by every job this class enqueues, including the product list request, so all
        /// plate searches carry the same job identifier to the queue.
        /// </summary>
        private static Guid plateSearchJobGuid = new Guid("{671286DD-92C4-42fb-A678-E102377F9048}");
        /// <summary>
        /// Aerodromes kept fresh by the automatic search; the Contains checks in AddEntity keep
        /// each aerodrome in it once.
        /// </summary>
        private List<Aerodrome> registeredAirfields = new List<Aerodrome>();
        /// <summary>
        /// Nesting depth of BeginBulkChanges/EndBulkChanges; while it is above zero, AddEntity
        /// defers its search.
        /// </summary>
        private int bulkChangeCount = 0;
        /// <summary>
        /// Aerodromes added during the current outermost bulk change; a nonzero value at the final
        /// EndBulkChanges triggers one combined search.
        /// </summary>
        private int changeCount = 0;
        /// <summary>
        /// Starts at construction time, so the first timer-driven search waits more than fifteen
        /// minutes; searches from AddEntity and EndBulkChanges do not move it.
        /// </summary>
        private DateTime lastUpdateCheckTime = DateTime.UtcNow;
        private IndependentTimer updateTimer;
        private ConnectivityQueue connectivityQueue;
        private MessageLog messageLog;

        public event EventHandler EntitiesChanged;
        public event EventHandler PlateExplicitDownloadFinished;
        public event EventHandler<PlateProductsEventArgs> PlateProductsArrived;
        public event EventHandler PlateProductIndexDownloaded;

        public PlateDownloadManager(ConnectivityQueue connectivityQueue, MessageLog messageLog)
        {
            this.connectivityQueue = connectivityQueue;
            this.messageLog = messageLog;
            registeredAirfields = new List<Aerodrome>();
            // Ticks every minute; OnUpdateTimerTick decides whether enough time has passed to
            // search.
            updateTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
            updateTimer.Tick += OnUpdateTimerTick;
            updateTimer.Start();
        }

        /// <summary>
        /// Returns a new sorted list and leaves the input untouched; plates are ordered by type
        /// rank from GetPlateTypeSortOrder, then by name.
        /// </summary>
        public static List<AirfieldPlate> SortAirfieldPlates(IEnumerable<AirfieldPlate> unsortedPlates)
        {
            List<AirfieldPlate> plates = new List<AirfieldPlate>(unsortedPlates);
            plates.Sort(SortAirfieldPlates);
            return plates;
        }

        private static int SortAirfieldPlates(AirfieldPlate plate1, AirfieldPlate plate2)
        {
            // Equal ranks fall through to name order, so SID and STAR charts, which both have rank
            // 0, are interleaved alphabetically.
            int response = GetPlateTypeSortOrder(plate1.Type).CompareTo(GetPlateTypeSortOrder(plate2.Type));
            if (response != 0)
                return response;

            // string.CompareTo uses the current culture, so name order can differ between locales.
            return plate1.Name.CompareTo(plate2.Name);
        }

        /// <summary>
        /// Lower ranks sort first. For example, a visual approach (1) precedes an ILS approach (2),
        /// and textual documents (99) come just before Other and every unlisted type, such as
        /// Supplement (100).
        /// </summary>
        private static int GetPlateTypeSortOrder(AirfieldDocumentType type)
        {

            switch (type)
            {
                case (AirfieldDocumentType.SID):
                case (AirfieldDocumentType.STAR):
                    return 0; 
                case (AirfieldDocumentType.VisualApproach):
                    return 1; 
                case (AirfieldDocumentType.ILSApproach):
                    return 2; 
                case (AirfieldDocumentType.AerodromeChart):
                    return 3; 
                case (AirfieldDocumentType.Mixed):
                    return 4; 
                case (AirfieldDocumentType.Textual):
                    return 99; 
                case (AirfieldDocumentType.Other):
                default:
                    return 100; 
            }
        }

        public ConnectivityQueue ConnectivityQueue
        {
            get { return connectivityQueue; }
        }

        /// <summary>
        /// With no planning license the result is Not Available. A license with the same owner as
        /// the planning license yields the re-login prompt. Any other found license yields its
        /// owner's name.
        /// </summary>
        public static string GetProductName(Guid productCode, PelroZoLicenseContainer licenses)
        {
            if (licenses.PlanningLicense != null)
            {
                PelroZoLicense license = licenses.FindLicense(productCode);
                if (license != null)
                {
                    if (license.Owner == licenses.PlanningLicense.Owner)
		                return "Log Out and Back In";
	                else
                        return license.Owner;
                }
            }
            return "Not Available";
        }

        /// <summary>
        /// Collects the distinct product codes of plates that have a currently valid license, in
        /// first-seen order; plates with Guid.Empty are skipped. Each duplicate check is a linear
        /// scan of the result list.
        /// </summary>
        public IEnumerable<Guid> GetPurchasedProducts(PelroZoLicenseContainer licenses)
        {
            List<Guid> result = new List<Guid>();
            foreach (AirfieldPlate plate in AllPlates)
                if (plate.ProductCode != Guid.Empty && licenses.FindValidLicense(plate.ProductCode) != null && !result.Contains(plate.ProductCode))
                    result.Add(plate.ProductCode);
            return result;
        }

        protected virtual void OnPlateExplicitDownloadFinished(EventArgs e)
        {
            if (PlateExplicitDownloadFinished != null)
                PlateExplicitDownloadFinished(this, e);
        }

        protected virtual void OnPlateProductIndexDownloaded(EventArgs e)
        {
            if (PlateProductIndexDownloaded != null)
                PlateProductIndexDownloaded(this, e);
        }

        protected virtual void OnPlateProductsArrived(PlateProductsEventArgs e)
        {
            if (PlateProductsArrived != null)
                PlateProductsArrived(this, e);
        }

        /// <summary>
        /// Example: an instance created at time T does nothing on its ticks at T+1 through T+15
        /// minutes. The first tick after T+15 searches and restarts the fifteen-minute wait from
        /// that moment.
        /// </summary>
        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            if (DateTime.UtcNow > lastUpdateCheckTime.AddMinutes(15))
            {
                PerformSearch();
                lastUpdateCheckTime = DateTime.UtcNow;
            }
        }

        public void RequestPlateProducts()
        {
            // Nothing is uploaded; the reply is handled by OnFinishedProductsDownload.
            DownloadDataJob job = new DownloadDataJob(plateSearchJobGuid, "http://" + InternetConnectivity.ServerAddress + "/data/plates.aspx?action=products", "Finding Plate Products");
            job.DownloadFinished += OnFinishedProductsDownload;
            connectivityQueue.EnqueueJob(job);
        }

        private void OnFinishedProductsDownload(object sender, DownloadDataFinishedEventArgs e)
        {
            // A failed download raises no event, so listeners hear only about replies that
            // arrived.
            if (e.Success)
            {
                PlateProductsEventArgs args;

                // A parse failure is handed to listeners inside the event args rather than thrown,
                // so handlers must check Exception before reading Products.
                try
                {
                    using (MemoryStream ms = new MemoryStream(e.DownloadedBytes))
                    {
                        List<PlateProduct> products = PlateProduct.Deserialize(ms);
                        args = new PlateProductsEventArgs(products);
                    }
                }
                catch (Exception ex)
                {
                    args = new PlateProductsEventArgs(ex);
                }

                OnPlateProductsArrived(args);
            }
        }

        public void PerformSearch(PlateProduct product)
        {
            PerformSearchByProduct(product.ProductCode);
        }

        public void PerformSearchByProduct(Guid productCode)
        {
            // The product code travels in job.Data, which tells OnFinishedPlateProductsDownload to
            // trim by product.
            DownloadDataJob job = new DownloadDataJob(plateSearchJobGuid, "http://" + InternetConnectivity.ServerAddress + "/data/plates.aspx?action=plateproducts&productcode=" + productCode.ToString(), "Finding Plates");
            job.Data = productCode;
            job.DownloadFinished += OnFinishedPlateProductsDownload;
            connectivityQueue.EnqueueJob(job);
        }

        public void PerformSearchByCountry(IcaoCountry country, bool includeNonAirfield)
        {
            // The compress=true in this URL makes the completion handler decompress the reply;
            // bool.ToString writes True or False.
            DownloadDataJob job = new DownloadDataJob(plateSearchJobGuid, "http://" + InternetConnectivity.ServerAddress + "/data/plates.aspx?action=aip&countrycode=" + country.Code + "&compress=true&includenonairfield=" + includeNonAirfield.ToString(), "Finding Plates");
            job.Data = country;
            job.DownloadFinished += OnFinishedPlateProductsDownload;
            connectivityQueue.EnqueueJob(job);
        }

        /// <summary>
        /// Searches the given aerodromes whatever their registration or result age, and throws
        /// InvalidOperationException for an empty list. On completion,
        /// PlateExplicitDownloadFinished is raised whether or not the download succeeded.
        /// </summary>
        public void PerformSearch(List<Aerodrome> airfields)
        {
            if (airfields.Count == 0)
                throw new InvalidOperationException();

            DownloadDataJob job = new DownloadDataJob(plateSearchJobGuid, "http://" + InternetConnectivity.ServerAddress + "/data/plates.aspx?action=search", "Finding Plates");
            job.SetUploadString(GenerateSearchRequest(airfields));
            job.DownloadFinished += OnFinishedExplicitDownload;
            connectivityQueue.EnqueueJob(job);
        }

        /// <summary>
        /// Builds one request for the registered aerodromes that need refreshing, and enqueues
        /// nothing when all of them are current.
        /// </summary>
        private void PerformSearch()
        {

            List<Aerodrome> searchAirfields = new List<Aerodrome>();
            foreach (Aerodrome airfield in registeredAirfields)
            {
                // Example: results valid from 30 hours ago put ValidityTime+24h six hours in the
                // past, so the aerodrome is searched again; results 10 hours old are skipped.
                AirfieldPlateResults docResults = FindPlates(airfield);

                // still need to search this one
                if (docResults == null || docResults.ValidityTime.AddHours(24) < DateTime.UtcNow)
                {
                    searchAirfields.Add(airfield);
                }
            }

            if (searchAirfields.Count > 0)
            {
                DownloadDataJob job = new DownloadDataJob(plateSearchJobGuid, "http://" + InternetConnectivity.ServerAddress + "/data/plates.aspx?action=search", "Finding Plates");
                job.SetUploadString(GenerateSearchRequest(searchAirfields));
                job.DownloadFinished += OnFinishedDownload;
                connectivityQueue.EnqueueJob(job);
            }
        }

        /// <summary>
        /// Writes a PlateSearch root with one Airfield element per aerodrome. ICAO is written only
        /// when the aerodrome has an ICAO entity. Position is always written, as the value from
        /// EarthPosition.ConvertToLong in invariant culture, so its digits do not depend on locale.
        /// </summary>
        private string GenerateSearchRequest(List<Aerodrome> searchAirfields)
        {
            using (MemoryStream tempStream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(tempStream, new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("PlateSearch");

                    foreach (Aerodrome airfield in searchAirfields)
                    {
                        writer.WriteStartElement("Airfield");
                        if (airfield.IcaoEntity != null)
                            writer.WriteAttributeString("ICAO", airfield.IcaoEntity.Identifier);
                        writer.WriteAttributeString("Position", EarthPosition.ConvertToLong(airfield.Position).ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    // Flush moves buffered output into tempStream before its bytes are copied; the
                    // return happens while the writer is still open.
                    writer.Flush();

                    tempStream.Seek(0L, SeekOrigin.Begin);
                    byte[] buffer = tempStream.ToArray();
                    return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                }
            }
        }

        private void OnFinishedPlateProductsDownload(object sender, DownloadDataFinishedEventArgs e)
        {
            DownloadDataJob job = (DownloadDataJob)sender;
            if (e.Success)
            {
                try
                {
                    byte[] bytes;
                    // Only country searches put compress=true in the URL, so the URL alone decides
                    // whether the reply is decompressed.
                    if (job.Url.IndexOf("compress=true") != -1)
                        bytes = InternetConnectivity.UncompressData(e.DownloadedBytes);
                    else
                        bytes = e.DownloadedBytes;

                    List<AirfieldPlateResults> results = ParseSearchResults(bytes);

                    List<AirfieldPlate> plates = new List<AirfieldPlate>();
                    // job.Data is a Guid for product searches and an IcaoCountry for country
                    // searches.
                    if (job.Data is Guid)
                    {
                        Guid productCode = (Guid)job.Data;
                        plates.AddRange(TrimProductResults(productCode));
                    }

                    if (job.Data is IcaoCountry)
                    {
                        IcaoCountry country = (IcaoCountry)job.Data;
                        plates.AddRange(TrimProductResults(country));
                    }

                    // The plates returned by TrimProductResults are merged together with the
                    // freshly parsed results.
                    base.MergeResults(plates, results);
                }
                catch (Exception)
                {
                    messageLog.ShowMessage(new Message(string.Format(LanguageStrings.NoticeWebDataCorruption, "Plate"), MessageSeverity.Warning));
                }

                // Raised after any successful download, even when parsing failed and only a
                // warning was logged.
                OnPlateProductIndexDownloaded(e);
            }
        }

        private void OnFinishedExplicitDownload(object sender, DownloadDataFinishedEventArgs e)
        {
            if (e.Success)
            {
                try
                {
                    List<AirfieldPlateResults> results = ParseSearchResults(e.DownloadedBytes);
                    base.MergeResults(new List<AirfieldPlate>(), results);
                }
                catch (Exception)
                {
                    messageLog.ShowMessage(new Message(string.Format(LanguageStrings.NoticeWebDataCorruption, "Plate"), MessageSeverity.Warning));
                }
            }

            // Raised on failure too, so a caller waiting on an explicit search always gets a
            // completion signal.
            OnPlateExplicitDownloadFinished(e);
        }

        /// <summary>
        /// Handles timer and registration searches; a failed download is silent, and a parse error
        /// only logs a warning.
        /// </summary>
        private void OnFinishedDownload(object sender, DownloadDataFinishedEventArgs e)
        {
            if (e.Success)
            {
                try
                {
                    List<AirfieldPlateResults> results = ParseSearchResults(e.DownloadedBytes);
                    base.MergeResults(new List<AirfieldPlate>(), results);
                }
                catch (Exception)
                {
                    messageLog.ShowMessage(new Message(string.Format(LanguageStrings.NoticeWebDataCorruption, "Plate"), MessageSeverity.Warning));
                }
            }
        }

        private List<AirfieldPlateResults> ParseSearchResults(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return AirfieldPlateContainer.Deserialize(ms);
            }
        }

        /// <summary>
        /// Calls nest. Only the outermost call resets the pending count, so additions made inside
        /// inner pairs are still counted.
        /// </summary>
        public void BeginBulkChanges()
        {
            bulkChangeCount++;
            if (bulkChangeCount == 1)
                changeCount = 0;
        }

        /// <summary>
        /// Example: Begin, Begin, two AddEntity calls, then End leaves the depth at 1 and does
        /// nothing. The final End sees two changes, raises EntitiesChanged and runs one search. An
        /// unmatched End clamps the depth to zero and returns without firing anything.
        /// </summary>
        public void EndBulkChanges()
        {
            bulkChangeCount--;
            if (bulkChangeCount < 0)
            {
                bulkChangeCount = 0;
                return;
            }

            if (bulkChangeCount == 0)
            {
                bool refresh = (changeCount != 0);
                changeCount = 0;
                if (refresh)
                {
                    OnEntitiesChanged(EventArgs.Empty);
                    PerformSearch();
                }
            }
        }

        public bool IsEntityRegistered(Aerodrome airfield)
        {
            if (airfield == null)
                throw new ArgumentNullException("entity");
            return registeredAirfields.Contains(airfield);
        }

        public void AddEntity(Aerodrome airfield)
        {
            if (airfield == null)
                throw new ArgumentNullException("entity");

            // A duplicate is ignored without an event. EntitiesChanged fires at once even inside a
            // bulk change; only the search is deferred.
            if (!registeredAirfields.Contains(airfield))
            {
                registeredAirfields.Add(airfield);
                OnEntitiesChanged(EventArgs.Empty);
                if (bulkChangeCount == 0)
                    PerformSearch();
                else
                    changeCount++;
            }
        }

        public void RemoveEntity(Aerodrome airfield)
        {
            if (airfield == null)
                throw new ArgumentNullException("entity");

            // Removal raises EntitiesChanged but starts no search and does not count toward bulk
            // changes.
            if (registeredAirfields.Contains(airfield))
            {
                registeredAirfields.Remove(airfield);
                OnEntitiesChanged(EventArgs.Empty);
            }
        }

        protected virtual void OnEntitiesChanged(EventArgs e)
        {
            if (EntitiesChanged != null)
                EntitiesChanged(this, e);
        }

        /// <summary>
        /// Raises EntitiesChanged even when the list was already empty, and starts no search.
        /// </summary>
        public void ClearEntities()
        {
            registeredAirfields.Clear();
            OnEntitiesChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Exposes the live list rather than a copy, so it reflects later additions and removals.
        /// </summary>
        public IEnumerable<Aerodrome> RegisteredAirfields
        {
            get { return registeredAirfields; }
        }
    }

    /// <summary>
    /// Carries either the parsed product list or the parse exception; the other property stays
    /// null.
    /// </summary>
    class PlateProductsEventArgs : EventArgs
    {
        private List<PlateProduct> products;
        private Exception exception;

        public PlateProductsEventArgs(List<PlateProduct> products)
        {
            this.products = products;
        }

        public PlateProductsEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        public List<PlateProduct> Products
        {
            get { return products; }
        }

        public Exception Exception
        {
            get { return exception; }
        }
    }

    /// <summary>
    /// Carries either a temporary file path or an exception; the other property stays null.
    /// </summary>
    class PlateDownloadedEventArgs : EventArgs
    {

        private string tempFile;
        private Exception exception;

        public PlateDownloadedEventArgs(string tempFile)
        {
            this.tempFile = tempFile;
        }

        public PlateDownloadedEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        public string TempFile
        {
            get { return tempFile; }
        }

        public Exception Exception
        {
            get { return exception; }
        }
    }

    class PlateProduct
    {
        private Guid productCode;
        private string name;
        private int plateCount;

        public PlateProduct(Guid productCode, string name, int plateCount)
        {
            this.productCode = productCode;
            this.name = name;
            this.plateCount = plateCount;
        }

        /// <summary>
        /// Throws ArgumentException when the stream has no AirfieldPlateProducts element, and
        /// returns an empty list for an empty element. A missing or malformed ProductCode or
        /// PlateCount attribute throws from the Guid constructor or int.Parse;
        /// OnFinishedProductsDownload passes that exception to listeners.
        /// </summary>
        public static List<PlateProduct> Deserialize(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;

            XmlReader reader = XmlReader.Create(stream, settings);
            if (reader.ReadToFollowing("AirfieldPlateProducts") == false)
                throw new ArgumentException("stream");

            List<PlateProduct> products = new List<PlateProduct>();

            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    // Stops at the closing tag, so anything after the product list is not read.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "AirfieldPlateProducts")
                        break;

                    // PlateProduct elements at any depth inside the list are read.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "PlateProduct")
                    {
                        Guid productCode = new Guid(reader.GetAttribute("ProductCode"));
                        string name = reader.GetAttribute("Name");
                        int plateCount = int.Parse(reader.GetAttribute("PlateCount"), CultureInfo.InvariantCulture);

                        PlateProduct product = new PlateProduct(productCode, name, plateCount);
                        products.Add(product);
                    }
                }
            }

            return products;
        }

        public Guid ProductCode
        {
            get { return productCode; }
        }

        public string Name
        {
            get { return name; }
        }

        public int PlateCount
        {
            get { return plateCount; }
        }
    }
}
