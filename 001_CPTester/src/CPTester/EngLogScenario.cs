namespace CPTester
{
	public partial class EngLog
	{
		/// <summary>
		/// The scenario being run as an ICS: its name, the running stage's script and the stage's
		/// settings (the editor layout's Tcl variables with their values).
		/// </summary>
		public string[] GetScenario()
		{
			return new string[] {
				ProfileDefinition.GetProfileNameFromPath(FormMain.mainForm.currentProfile),
				activeStage.testScript,
				StageDefinition.MakeICSXML(activeStage.testScript) };
		}
	}
}
