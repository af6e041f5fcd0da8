namespace CPTester.Properties
{
	/// <summary>
	/// The images and icons the forms take from the project resources, read from the embedded
	/// CPTester.Properties.Resources.
	/// </summary>
	internal static class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("CPTester.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Drawing.Icon Perseval
		{
			get { return (global::System.Drawing.Icon)ResourceManager.GetObject("Perseval"); }
		}

		internal static global::System.Drawing.Bitmap Edit_UndoHS
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Edit_UndoHS"); }
		}

		internal static global::System.Drawing.Bitmap database_read_only
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("database_read_only"); }
		}
	}
}
