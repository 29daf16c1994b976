/*
 * Shapes for an app list and a user session: AppDetail names an app with its icon, the employee
 * name and a request count of any type.
 */
namespace SYSALIN.ApprovalCenterMiddleWare.Common.Entities
{
    public class AppDetail
    {
        public string AppID { get; set; }
        public string AppName { get; set; }
        public string AppIcon { get; set; }
        public string EmpName { get; set; }
        public object RquestCount { get; set; }
    }

    public class UserDetails
    {
        public string EmpName { get; set; }
        public string SessioID { get; set; }
    }
}
