// Stand-in for the platform's Kingdee.BOS.BusinessEntity.StaffPost.StaffSuperior: a staff member on a superior post.
namespace Kingdee.BOS.BusinessEntity.StaffPost
{
    public class StaffSuperior
    {
        public string FStaffNumber { get; set; }

        public string FPostNumber { get; set; }
    }
}
