namespace Garvelix.PelroZo.Planning
{
    using Garvelix.Aviation;
    using Garvelix.Aviation.Managers;

    /// <summary>
    /// Class for user configurable planning warning options
    /// </summary>
    public class PlanningWarningOptions : BufferedOptions
    {
        /// <summary>
        /// Initialises a new instance of the PlanningWarningOptions class
        /// </summary>
        public PlanningWarningOptions()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about class E.
        /// </summary>
        public bool WarnAboutClassE
        {
            // Every setter below notifies only on an actual change, so assigning the same value
            // raises nothing and triggers no warning rebuild.
            get
            {
                return this.warnAboutClassE;
            }

            set
            {
                if (value != this.warnAboutClassE)
                {
                    this.warnAboutClassE = value;
                    // NotifyPropertyChanged comes from BufferedOptions. The provision service
                    // listens to this class's OptionsChanged, so each notify that reaches it
                    // rebuilds all warnings.
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about MATZ
        /// </summary>
        public bool WarnAboutMatz
        {
            get
            {
                return this.warnAboutMatz;
            }

            set
            {
                if (value != this.warnAboutMatz)
                {
                    this.warnAboutMatz = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about ATZ
        /// </summary>
        public bool WarnAboutAtz
        {
            get
            {
                return this.warnAboutAtz;
            }

            set
            {
                if (value != this.warnAboutAtz)
                {
                    this.warnAboutAtz = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about sporting
        /// </summary>
        public bool WarnAboutSporting
        {
            get
            {
                return this.warnAboutSporting;
            }

            set
            {
                if (value != this.warnAboutSporting)
                {
                    this.warnAboutSporting = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about tmz
        /// </summary>
        public bool WarnAboutTmz
        {
            get
            {
                return this.warnAboutTmz;
            }

            set
            {
                if (value != this.warnAboutTmz)
                {
                    this.warnAboutTmz = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about extra time.
        /// </summary>
        public bool WarnAboutExtraTime
        {
            get
            {
                return this.warnAboutExtraTime;
            }

            set
            {
                if (value != this.warnAboutExtraTime)
                {
                    this.warnAboutExtraTime = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about MSA
        /// </summary>
        public bool WarnAboutMsa
        {
            get
            {
                return this.warnAboutMsa;
            }

            set
            {
                if (value != this.warnAboutMsa)
                {
                    this.warnAboutMsa = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a string that is the 'chart warning' options value.
        /// </summary>
        internal string ChartWarningText
        {
            get
            {
                return this.chartWarningText;
            }

            set
            {
                // A null value is compared like any other string, so setting null over a non-null
                // text counts as a change.
                if (value != this.chartWarningText)
                {
                    this.chartWarningText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about class B
        /// </summary>
        public bool WarnAboutClassB
        {
            get
            {
                return this.warnAboutClassB;
            }

            set
            {
                if (value != this.warnAboutClassB)
                {
                    this.warnAboutClassB = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about class C
        /// </summary>
        public bool WarnAboutClassC
        {
            get
            {
                return this.warnAboutClassC;
            }

            set
            {
                if (value != this.warnAboutClassC)
                {
                    this.warnAboutClassC = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to warn about class D
        /// </summary>
        public bool WarnAboutClassD
        {
            get
            {
                return this.warnAboutClassD;
            }

            set
            {
                if (value != this.warnAboutClassD)
                {
                    this.warnAboutClassD = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        #region Private Fields

        /// <summary>
        /// By default the B, C and D classes, MSA and extra time warn, while E, MATZ and ATZ do
        /// not. Sporting and TMZ default to false without being set explicitly, and gliding
        /// warnings follow the TMZ option.
        /// </summary>
        private bool warnAboutClassD = true;
        private bool warnAboutClassE = false;
        private bool warnAboutMatz = false;
        private bool warnAboutAtz = false;
        private bool warnAboutSporting;
        private bool warnAboutTmz;
        private bool warnAboutMsa = true;
        private bool warnAboutClassC = true;
        private bool warnAboutClassB = true;
        private bool warnAboutExtraTime = true;
        private string chartWarningText = "At least one loaded chart is out of date; new charts may be available.";

        #endregion
    }
}
