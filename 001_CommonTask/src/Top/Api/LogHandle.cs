/*
 * Declares the log message levels and the ways a log file can be split: by day, week, month, year
 * or file size.
 */
using Top.Api;

namespace Top.Api
{
    public enum MsgLevel
    {
        Debug,
        Infor,
        Warn,
        Error
    }

    public enum LogFileSplit
    {
        Daily = 0,//按天
        Weekly = 1,//按周
        Monthly = 2,//按月
        Annually = 3,//按年
        Sizely = 4  //按文件大小
    }
}
