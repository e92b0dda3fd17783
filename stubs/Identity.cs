// Stand-in for the repository server, its client library and sign-in, which can't be had here:
// a plain sign-in. The user's favorites folder, inbox and personal category root are the
// objects of those ProgIDs whose parent is the user.
namespace CrystalDecisions.Enterprise
{
	public class Identity
	{
		private InfoStore m_infoStore;

		/// <summary>
		/// Signs the user in to the store: the store's session is then the user's.
		/// </summary>
		public Identity(InfoStore infoStore, int userId)
		{
			m_infoStore = infoStore;
			infoStore.EnterpriseSession = new EnterpriseSession(new UserInfo(userId));
		}

		public InfoStore InfoStore { get { return m_infoStore; } }
		public string UserRootFolderID { get { return userChildID("CrystalEnterprise.FavoritesFolder"); } }
		public string UserInboxFolderID { get { return userChildID("CrystalEnterprise.Inbox"); } }
		public string UserRootCategoryID { get { return userChildID("CrystalEnterprise.PersonalCategory"); } }

		private string userChildID(string progID)
		{
			int userId = m_infoStore.EnterpriseSession.UserInfo.UserId;
			foreach (InfoObject obj in m_infoStore.Objects)
			{
				if (obj.ParentID == userId && obj.ProgID == progID)
					return obj.ID.ToString();
			}
			return null;
		}
	}

	public class EnterpriseSession
	{
		private UserInfo m_userInfo;

		internal EnterpriseSession(UserInfo userInfo)
		{
			m_userInfo = userInfo;
		}

		public UserInfo UserInfo { get { return m_userInfo; } }
	}

	public class UserInfo
	{
		private int m_userId;

		internal UserInfo(int userId)
		{
			m_userId = userId;
		}

		public int UserId { get { return m_userId; } }
	}
}
