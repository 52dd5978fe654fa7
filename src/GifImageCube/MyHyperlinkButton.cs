using System.Windows.Controls;

namespace GifImageCube
{
    /// <summary>
    /// A HyperlinkButton that code can click: ClickMe navigates to NavigateUri in TargetName, as a
    /// click would.
    /// </summary>
    public class MyHyperlinkButton : HyperlinkButton
    {
        public void ClickMe()
        {
            base.OnClick();
        }
    }
}
