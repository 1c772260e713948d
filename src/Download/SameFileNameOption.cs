/*
 * Choices for a download whose target file name already exists.
 */
namespace MIVETRO.Web.Download
{
    public enum SameFileNameOption
    {
        AutoReName = 0,		//自动文件名
        Override = 1,		//覆盖
        Leave = 2			//放弃，不覆盖	
    }
}
