/*
 * Names the button layouts a dialog can be shown with.
 */
namespace UIControls
{
	public enum DialogButtons {Cancel, OK, OKCancel, YesNoCancel, YesNo, None, Close, Single, UserMessage};
}
