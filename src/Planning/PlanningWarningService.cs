using System;
using System.Collections.Generic;

using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// Handles the add-and-remove of planning warnings in a detached manner, allowing multiple areas to share
    /// and use it, and individual areas to subscribe to the change event of warnings.
    /// </summary>
    internal class PlanningWarningService
    {
        List<PlanningWarning> warnings;

        public PlanningWarningService()
        {
            warnings = new List<PlanningWarning>();
        }

        /// <summary>
        /// Nesting depth of BeginChanges calls. One WarningsChanged event is raised only when the
        /// outermost EndChanges returns the depth to zero, and only if anything changed in between.
        /// </summary>
        int changeCount;
        bool changesMade;

        public void BeginChanges()
        {
            changeCount++;
            // The flag is reset only on entering the outermost level, so changes made inside
            // nested levels are still reported.
            if (changeCount == 1)
            {
                changesMade = false;
            }
        }

        /// <summary>
        /// Every BeginChanges must be matched by exactly one call to this method, or the event is
        /// never raised again.
        /// </summary>
        public void EndChanges()
        {
            changeCount--;
            if (changeCount == 0 && changesMade)
            {
                OnWarningsChanged(EventArgs.Empty);
            }
        }

        public event EventHandler WarningsChanged;

        protected virtual void OnWarningsChanged(EventArgs e)
        {
            if (WarningsChanged != null)
            {
                WarningsChanged(this, e);
            }
        }

        public PlanningWarning[] Warnings
        {
            // Returns a copy, so callers may add or remove warnings while looping over it.
            get { return warnings.ToArray(); }
        }

        void NotifyChangesMade()
        {
            if (changeCount == 0)
            {
                OnWarningsChanged(EventArgs.Empty);
            }
            else
            {
                changesMade = true;
            }
        }

        public void AddWarning(PlanningWarning warning)
        {
            warnings.Add(warning);
            NotifyChangesMade();
        }

        public void RemoveWarning(PlanningWarning warning)
        {
            // The event is raised even if the warning was not in the list.
            warnings.Remove(warning);
            NotifyChangesMade();
        }

        public void RemoveWarnings(Guid type)
        {
            bool change = false;
            for (int i = warnings.Count - 1; i >= 0; i--)
            {
                if (warnings[i].Type == type)
                {
                    warnings.RemoveAt(i);
                    change = true;
                }
            }

            // Removing a type with no matching warnings raises no event.
            if (change)
            {
                NotifyChangesMade();
            }
        }

        public void ClearWarnings()
        {
            if (warnings.Count > 0)
            {
                warnings.Clear();
                NotifyChangesMade();
            }
        }
    }

    /// <summary>
    /// A planning warning describes a single problem with a flight plan, and
    /// optionally notifies subscribers when this problem is clicked on.
    /// </summary>
    internal class PlanningWarning
    {
        Guid type;
        string text;
        object data;
        PelroZoWarningColors colors;
        WarningActionType actionType;
        string actionText;

        /// <summary>
        /// Constructs a warning object with the specified type, warning text. Defaults to a red warning colorisation.
        /// </summary>
        /// <param name="type">The logical type of the warning, used for correlating sets of warnings.</param>
        /// <param name="text">The text to display in the warning panel or bar.</param>
        public PlanningWarning(Guid type, string text)
        {
            this.type = type;
            this.text = text;
            this.colors = PelroZoColorTable.RedPlanningWarningColors;
        }

        /// <summary>
        /// Constructs a warning object with the specified type, warning text and display colorisation.
        /// </summary>
        /// <param name="type">The logical type of the warning, used for correlating sets of warnings.</param>
        /// <param name="text">The text to display in the warning panel or bar.</param>
        public PlanningWarning(Guid type, string text, PelroZoWarningColors colors)
            : this(type, text)
        {
            this.colors = colors;
        }

        public bool SmallText
        {
            // The white colour set marks a warning that is shown in small text.
            get { return this.colors == PelroZoColorTable.WhitePlanningWarningColors; }
        }

        public WarningActionType ActionType
        {
            get { return this.actionType; }
            set { this.actionType = value; }
        }

        public string ActionText
        {
            get { return this.actionText; }
            set { this.actionText = value; }
        }

        public Guid Type
        {
            get { return type; }
        }
        public string Text
        {
            get { return text; }
        }
        public PelroZoWarningColors Colors
        {
            get { return colors; }
        }

        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Lets a view decide whether to present the warning as clickable.
        /// </summary>
        internal bool IsClickSubscribed
        {
            get { return Click != null; }
        }
        public event EventHandler Click;

        protected internal virtual void OnClick(EventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }
    }
}
