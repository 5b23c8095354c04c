/*
 * Supplies the menu images as empty 16×16 bitmaps. Each getter creates a new bitmap on every read,
 * so each caller receives a separate object.
 */
using System.Drawing;

namespace Essential.Editor.Properties
{
	/// <summary>
	/// The menu images; blank placeholders.
	/// </summary>
	internal static class Resources
	{
		private static Bitmap Blank()
		{
			return new Bitmap(16, 16);
		}

		internal static Bitmap close2
		{
			get { return Blank(); }
		}

		internal static Bitmap gear16
		{
			get { return Blank(); }
		}

		internal static Bitmap delete
		{
			get { return Blank(); }
		}

		internal static Bitmap ProjectProperties16
		{
			get { return Blank(); }
		}

		internal static Bitmap Open16
		{
			get { return Blank(); }
		}
	}
}
