namespace MIVETRO.Log
{
    /// <summary>
    /// The kind of a log entry. Each kind is written to a log file of its own name.
    /// </summary>
    public enum LogType
    {
        FILE = 0,		//文件、配置
        Crawler = 1		//爬虫、下载
    }
}
