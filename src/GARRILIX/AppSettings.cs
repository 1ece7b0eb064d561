using Cyrotor.Services;

namespace GARRILIX
{
    /// <summary>
    /// The app's constants (job report statuses, crew member and subcontractor types, the labour
    /// resource class) and, through App.AS, the signed-in user as saved in the device settings.
    /// </summary>
    public class AppSettings
    {
        #region JrSx status
        public static int _JrSxALL = -1;
        public static int _JrSxOpen = 1;
        public static int _JrSxInProcess = 2;
        public static int _JrSxSubmitted = 3;
        public static int _JrSxAccepted = 4;

        public static string _JrSxOpenText = "Open";
        public static string _JrSxInProcessText = "In-Process";
        public static string _JrSxSubmittedText = "Submitted";
        public static string _JrSxAcceptedText = "Accepted";
        #endregion

        #region Types
        public int EmployeeXoTypeID => 1;
        public string EmployeeXoTypeIDTag => "Employee";
        public int CasualLaborXoTypeID => 2;
        public string CasualLaborXoTypeIDTag => "Casual Labor";
        public int SubcontractXoTypeID => 3;
        public int ResourceClassLabor => 1;
        #endregion

        #region User (saved settings)
        public int UserID => Settings.GetValueOrDefault("UserID", 0);
        public int UserXoID => Settings.GetValueOrDefault("UserXoID", 0);
        public int UserXoTypeID => Settings.GetValueOrDefault("UserXoTypeID", 0);
        public string UserName => Settings.GetValueOrDefault("UserName", "");
        public bool UserIsSubcontractor => UserXoTypeID == SubcontractXoTypeID;
        #endregion
    }
}
