// Stand-in for DevExpress.LookAndFeel: the style settings are kept; plain Windows Forms draws
// the controls in its own style.
namespace DevExpress.LookAndFeel
{
	public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

	public class UserLookAndFeel
	{
		public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

		public LookAndFeelStyle Style { get; set; } = LookAndFeelStyle.Skin;

		public bool UseDefaultLookAndFeel { get; set; } = true;

		public string SkinName { get; set; }

		public void SetSkinStyle(string skinName) => SkinName = skinName;
	}
}
