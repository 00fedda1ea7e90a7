/*
 * Records whether a site login has succeeded: None or Successful.
 */
namespace PRIRONOR.RScriptBase
{
	public enum SiteLoginType
	{
		None,
		Successful,
	}
}
