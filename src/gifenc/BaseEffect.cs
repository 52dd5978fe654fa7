using System.Windows;
using System.Windows.Media.Imaging;

namespace gifenc
{
	public class BaseEffect
	{
		/// <summary>
		/// Override to alter a frame. This base returns the same bitmap.
		/// </summary>
		public virtual WriteableBitmap ProcessFrame(WriteableBitmap bmp)
		{
			return bmp;
		}
	}
}
