/*
 * Records one staff member's role and grade, plus their UUID and name, all set at once through the
 * single constructor.
 */
namespace Delta.Network.Container
{
	public class StaffInfo
	{
		public enum GradeId
		{
			Guest = 0,
			PrecedingUser = 5,
			Exhibitor = 10,
			/// <summary>
			/// Numeric order differs from listing order: Staff is 30 but Developer, listed after
			/// it, is 20, so compare grades by value.
			/// </summary>
			Staff = 30,
			Developer = 20,
			Owner = 9999,
			Master = 99999
		}

		public enum RoleId
		{
			None = 0,
			Host = 1,
			Cast = 2
		}

		public StaffInfo.RoleId roleId;
		public StaffInfo.GradeId gradeId;

		public string uuid;
		public string name;

		public StaffInfo(StaffInfo.RoleId roleId, StaffInfo.GradeId gradeId, string uuid, string name)
		{
			this.roleId = roleId;
			this.gradeId = gradeId;
			this.uuid = uuid;
			this.name = name;
		}
	}
}
