/// <summary>
/// Page helper; the pages in this code only create it.
/// </summary>
public class AspxHelper
{
}
