using System;
using System.IO;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Edits a scenario: its sequence of stages, mode, livery, pre and post scripts, notes and
	/// auto-selection list. Without edit rights it only shows them.
	/// </summary>
	public partial class FormProfileEditor : Form
	{
		private ProfileDefinition profile;
		private string profilePath;

		/// <summary>
		/// An empty or null path starts a new scenario.
		/// </summary>
		public FormProfileEditor(string path, bool editAllowed)
		{
			InitializeComponent();
			profilePath = path ?? "";
			profile = profilePath.Length > 0 ? new ProfileDefinition(profilePath) : new ProfileDefinition();
			Text = "Scenario " + (profilePath.Length > 0 ? profile.name : "(new)");
			comboBoxMode.Items.AddRange(Enum.GetNames(typeof(ProfileDefinition.SequenceMode)));
			comboBoxMode.SelectedIndex = (int)profile.mode;
			textBoxLivery.Text = profile.livery;
			textBoxPre.Text = profile.preScript;
			textBoxPost.Text = profile.postScript;
			textBoxNotes.Text = profile.notes;
			ListStages();
			foreach (Control control in Controls)
			{
				control.Enabled = (editAllowed && !profile.readOnly) || control == cancelButton || control == listBoxStages;
			}
		}

		public string GetProfilePath()
		{
			return profilePath;
		}

		/// <summary>
		/// Rewrites the profiles' references to a stage file that moved from oldPath to newPath.
		/// root is the stage folder (Terminals or Analysers) the profiles store stage paths
		/// relative to; the profiles are those in the Profiles folder beside it, with its
		/// subfolders when allFolders is set.
		/// </summary>
		public static void ModifyStagePath(DirectoryInfo root, string oldPath, string newPath, bool allFolders)
		{
			// Profiles hold the relative path in CDATA with backslashes, e.g. <![CDATA[A\pay.xrt]]>.
			string oldStage = "[" + oldPath.Substring(root.FullName.Length + 1).Replace('/', '\\') + "]";
			string newStage = "[" + newPath.Substring(root.FullName.Length + 1).Replace('/', '\\') + "]";
			DirectoryInfo profiles = new DirectoryInfo(root.Parent.FullName + "\\Profiles");
			foreach (FileInfo file in profiles.GetFiles("*.xrm", allFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
			{
				ProfileDefinition.AmendStage(file, oldStage, newStage);
			}
		}

		private void ListStages()
		{
			listBoxStages.Items.Clear();
			foreach (string stage in profile.sequence)
			{
				if (stage.StartsWith("<"))
				{
					listBoxStages.Items.Add("Dynamic Stage");
				}
				else
				{
					listBoxStages.Items.Add(ProfileDefinition.GetProfileNameFromPath(stage) + (Path.GetExtension(stage) == ".xrt" ? " (Terminal)" : " (Analyser)"));
				}
			}
		}

		/// <summary>
		/// Appends a stage file to the sequence.
		/// </summary>
		public void AddStage(string stagePath)
		{
			profile.sequence.Add(stagePath);
			ListStages();
			listBoxStages.SelectedIndex = profile.sequence.Count - 1;
		}

		private void buttonAddStage_Click(object sender, EventArgs e)
		{
			bool terminal = sender == buttonAddTerminal;
			ProfileLoader loader = new ProfileLoader(terminal ? ".xrt" : ".xra", terminal ? "Add a Terminal Stage" : "Add an Analyser Stage", null);
			if (loader.ShowDialog() == DialogResult.OK)
			{
				AddStage(loader.GetSelectedFile());
			}
		}

		private void buttonNewStage_Click(object sender, EventArgs e)
		{
			StageDefinition stage = StageEditor.NewStage(sender == buttonNewTerminal ? StageDefinition.StageType.Terminal : StageDefinition.StageType.Analyse);
			if (stage != null && new StageEditor(stage).ShowDialog() == DialogResult.OK)
			{
				AddStage(stage.path);
			}
		}

		private void buttonEditStage_Click(object sender, EventArgs e)
		{
			int i = listBoxStages.SelectedIndex;
			if (i >= 0 && !((string)profile.sequence[i]).StartsWith("<"))
			{
				StageDefinition stage = new StageDefinition((string)profile.sequence[i]);
				if (new StageEditor(stage).ShowDialog() == DialogResult.OK)
				{
					FormMain.peventLog.LogEvent(ProfileEventLog.EventCode.ev_stage_edit, profile.name, stage.name);
				}
			}
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			if (listBoxStages.SelectedIndex >= 0)
			{
				profile.sequence.RemoveAt(listBoxStages.SelectedIndex);
				ListStages();
			}
		}

		/// <summary>
		/// Moves the selected stage one place up (buttonUp) or down.
		/// </summary>
		private void buttonMove_Click(object sender, EventArgs e)
		{
			int i = listBoxStages.SelectedIndex;
			int j = sender == buttonUp ? i - 1 : i + 1;
			if (i >= 0 && j >= 0 && j < profile.sequence.Count)
			{
				object stage = profile.sequence[i];
				profile.sequence[i] = profile.sequence[j];
				profile.sequence[j] = stage;
				ListStages();
				listBoxStages.SelectedIndex = j;
			}
		}

		private void buttonLivery_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.InitialDirectory = FormMain.m_sLiveriesPath;
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				textBoxLivery.Text = Path.GetFileName(ofd.FileName);
			}
		}

		private void buttonAutoSelect_Click(object sender, EventArgs e)
		{
			new FormAutoSelectSetup(profile).ShowDialog();
		}

		/// <summary>
		/// Save asks where to put a new scenario; Save As always asks.
		/// </summary>
		private void buttonSave_Click(object sender, EventArgs e)
		{
			string path = profilePath;
			if (path.Length == 0 || sender == buttonSaveAs)
			{
				ProfileLoader loader = new ProfileLoader(".xrm", "Save Scenario", profile.name.Length > 0 ? profile.name : "New Scenario");
				if (loader.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				path = loader.GetSelectedFile();
			}
			Save(path);
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Writes the scenario and records the save, or the creation of a new file, in the
		/// scenario's history, with a mode change as its own entry.
		/// </summary>
		public void Save(string path)
		{
			ProfileDefinition.SequenceMode oldMode = profile.mode;
			bool created = !File.Exists(path);
			profile.mode = (ProfileDefinition.SequenceMode)comboBoxMode.SelectedIndex;
			profile.livery = textBoxLivery.Text;
			profile.preScript = textBoxPre.Text;
			profile.postScript = textBoxPost.Text;
			profile.notes = textBoxNotes.Text;
			profile.Save(path);
			profilePath = path;
			profile.name = ProfileDefinition.GetProfileNameFromPath(path);
			Text = "Scenario " + profile.name;
			if (profile.mode != oldMode)
			{
				FormMain.peventLog.LogEvent(ProfileEventLog.EventCode.ev_mode_edit, profile.name, profile.mode.ToString());
			}
			FormMain.peventLog.LogEvent(created ? ProfileEventLog.EventCode.ev_created : ProfileEventLog.EventCode.ev_save, profile.name, "");
		}
	}
}
