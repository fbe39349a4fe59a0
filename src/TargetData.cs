using System.Collections;

/// <summary>
/// What the content service says a recognised target carries. Which members are filled depends on
/// TargetType; the rest read as empty.
/// </summary>
public class TargetData
{
	public string ErrorCode;
	public string TargetType;
	public string TargetDesc;
	public string TargetFile;
	public string TargetAssetName;
	public string TargetTitle;
	public string TargetSubTitle;
	public string TargetThumbUrl;
	public string TargetMediaUrl;
	public string TargetHtmlUrl;
	public string TargetLinkUrl;
	public string TargetIcon;
	public string Address1;
	public string Address2;
	public string Address3;
	public ArrayList Phones;
	public ArrayList Emails;
	public ArrayList ButtonMain;
	public ArrayList ButtonMainTitle;
	public ArrayList ButtonLink;
	public ArrayList ButtonMainIcon;
	public ArrayList ButtonLinkIcon;
}
