namespace Garvelix.PelroZo.UI
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Picks a file of one type in one folder, to open or to save. The folder's files of that
    /// extension are listed by name (without the extension), sorted; when saving, a name can also
    /// be typed. SelectedFile is the full path of the choice once ShowDialog returns OK.
    /// </summary>
    internal class FileOpenDialog : ScaledUIControl
    {
        string folder;
        string extension;
        bool saving;
        string selectedFile = string.Empty;
        List<string> names;
        SimpleList list;
        TextBox nameBox;
        SkdColorButton okButton;

        /// <param name="folder">The folder listed and saved into.</param>
        /// <param name="extension">The extension of the files, with its dot (".flightplan").</param>
        /// <param name="saving">True to choose a file to save (a new name may be typed).</param>
        /// <param name="fileTypeName">What the files are called in the title ("Route").</param>
        /// <param name="image">The file type's icon; the list shows names only.</param>
        public FileOpenDialog(string folder, string extension, bool saving, string fileTypeName, Win32.IImage image)
        {
            this.folder = folder;
            this.extension = extension;
            this.saving = saving;
            this.Title = (saving ? "Save " : "Open ") + fileTypeName;

            this.okButton = SkdColorButton.CreateGreen(saving ? "Save" : "Open");
            this.okButton.Enabled = false;
            this.okButton.Activate += new EventHandler(OnOkButtonActivate);
            this.Buttons.Add(this.okButton);

            this.list = new SimpleList();
            this.list.Dock = DockStyle.Fill;
            this.list.SupportsSelection = true;
            this.list.TabIndex = 1;
            this.list.SelectedIndexChanged += new EventHandler(OnListSelectedIndexChanged);
            this.Controls.Add(this.list);

            if (saving)
            {
                this.nameBox = new TextBox();
                this.nameBox.Dock = DockStyle.Top;
                this.nameBox.TabIndex = 0;
                this.nameBox.TextChanged += new EventHandler(OnNameBoxTextChanged);
                this.Controls.Add(this.nameBox);
            }
            this.list.BringToFront();

            this.names = GetFileNames();
            List<SimpleListItem> items = new List<SimpleListItem>();
            foreach (string name in this.names)
                items.Add(new TextListItem(name));
            this.list.SetItems(items);
        }

        /// <summary>
        /// The full path of the file chosen. Set before ShowDialog to start from that file.
        /// </summary>
        public string SelectedFile
        {
            get { return selectedFile; }
            set
            {
                selectedFile = value ?? string.Empty;
                string name = Path.GetFileNameWithoutExtension(selectedFile);
                if (nameBox != null)
                    nameBox.Text = name;
                for (int i = 0; i < names.Count; i++)
                {
                    if (string.Compare(names[i], name, StringComparison.InvariantCultureIgnoreCase) == 0)
                        list.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// The names, without the extension, of the folder's files of the extension, in order.
        /// </summary>
        List<string> GetFileNames()
        {
            List<string> names = new List<string>();
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*" + extension))
                {
                    // The pattern also matches longer extensions that start the same way.
                    if (string.Compare(Path.GetExtension(file), extension, StringComparison.InvariantCultureIgnoreCase) == 0)
                        names.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
            names.Sort(StringComparer.CurrentCultureIgnoreCase);
            return names;
        }

        /// <summary>
        /// The name chosen: the typed one when saving, otherwise the selected row's.
        /// </summary>
        string ChosenName
        {
            get
            {
                if (nameBox != null)
                    return nameBox.Text.Trim();
                return list.SelectedIndex >= 0 ? names[list.SelectedIndex] : string.Empty;
            }
        }

        void OnListSelectedIndexChanged(object sender, EventArgs e)
        {
            if (nameBox != null && list.SelectedIndex >= 0)
                nameBox.Text = names[list.SelectedIndex];
            UpdateOkButton();
        }

        void OnNameBoxTextChanged(object sender, EventArgs e)
        {
            UpdateOkButton();
        }

        void UpdateOkButton()
        {
            string name = ChosenName;
            okButton.Enabled = name.Length != 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        }

        void OnOkButtonActivate(object sender, EventArgs e)
        {
            string name = ChosenName;
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                return;
            selectedFile = Path.Combine(folder, name + extension);
            DialogResult = DialogResult.OK;
        }
    }
}
