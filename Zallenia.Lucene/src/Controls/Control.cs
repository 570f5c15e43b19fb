/*
 * Holds one row of the controls table plus the tips, label and visibility read from the host
 * application. The scanner treats the string "None" in the secondary and tertiary parent fields as
 * no parent at that level.
 */
namespace Zallenia.Lucene.Controls
{
	class Control
	{
		public string ControlName { get; set; }
		public string ControlType { get; set; }
		public int ID { get; set; }
		public string TabSetName { get; set; }
		public string LocalizedTabSetName { get; set; }
		public string TabName { get; set; }
		public string LocalizedTabName { get; set; }
		public string Supertip { get; set; }
		public string Screentip { get; set; }
		public string Label { get; set; }
		public bool Visible { get; set; }

		public string ParentControl { get; set; }
		public string SecondaryParentControl { get; set; }
		public string TertiaryParentControl { get; set; }
	}
}
