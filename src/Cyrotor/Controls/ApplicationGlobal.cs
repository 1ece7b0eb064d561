/*
 * Holds app-wide static values for the UI: placement rectangles for a row of buttons, font and
 * display metrics, a color palette, and integer codes for document types, workflow types, CRM
 * classes and activity kinds. Nothing here is computed. The metric fields start at zero and stay
 * zero until some other code assigns them. Every other field has a fixed initial value. All
 * members are public static, so every caller reads and writes one shared copy for the whole app.
 */
namespace Cyrotor.Controls
{
	using Xamarin.Forms;

	public static class ApplicationGlobal
	{

		/// <summary>
		/// Three slots in one row, each 80 by 80. They sit a quarter apart on x (.25, .50, .75) and
		/// share a y of .98, so they space evenly across the width near the bottom edge.
		/// </summary>
		public static Rectangle _RBPositionBottomLeft { set; get; } = new Rectangle(.25, .98f, 80, 80);
		public static Rectangle _RBPositionBottomCenter { set; get; } = new Rectangle(.50, .98f, 80, 80);
		public static Rectangle _RBPositionBottomRight { set; get; } = new Rectangle(.75, .98f, 80, 80);

		/// <summary>
		/// A five-way version of the same row: four slots at 0.2 steps on x, at the same y of .98
		/// and the same 80 by 80 size as the three-slot set.
		/// </summary>
		public static Rectangle _RBPositionBottomL1 { set; get; } = new Rectangle(.20f, .98f, 80, 80);
		public static Rectangle _RBPositionBottomL2 { set; get; } = new Rectangle(.40f, .98f, 80, 80);
		public static Rectangle _RBPositionBottomR1 { set; get; } = new Rectangle(.60f, .98f, 80, 80);
		public static Rectangle _RBPositionBottomR2 { set; get; } = new Rectangle(.80f, .98f, 80, 80);

		/// <summary>
		/// These metrics are 0 until assigned elsewhere. Any layout math that reads them first,
		/// such as dividing by _displayScale or _charWidth, sees zero.
		/// </summary>
		public static double _standardFontSize = 0;
		public static double _enhancedFontSize = 0;
		public static double _largeFontSize = 0;
		public static int _displayHeightPixels = 0;
		public static int _displayWidthPixels = 0;
		public static double _displayScale = 0;
		public static double _charHeight = 0;
		public static double _charWidth = 0;
		public static double _inputVerticalSeperation = 0;

		public static Color _bgColorAlt = Color.FromHex("#FEEAE0");
		public static Color _bgColor = Color.FromHex("#E0F4FE");

		public static Color _baseColor = Color.FromHex("#03A9F4"); // Medium Blue - COLOR LIGHT BLUE  03 A9 F4 (3,169,244)
		public static Color _emphasisColor = Color.FromHex("#027FB7"); // MEDIUM BLUE - COLOR - 02 7F B7 (2,127,183)
		public static Color _darkColor = Color.FromHex("#02557A"); // DARK BLUE - COLOR GARRILIX 02 55 7A (2,85,122) #02557A

		public static Color _accentColor = Color.FromHex("#F403A9"); // PINK MAGENTA - COLOR GARRILIX F4 03 A9
		// RED  #F40331 F4 03 31  (244,3,49)

		public static Color _salesColor = Color.FromHex("#567D02"); // GREEN - COLOR GARRILIX 56 7D 02 (86,125,2) 
		public static Color _serviceColor = Color.FromHex("#F44E03"); // ORANGE - COLOR GARRILIX F4 4E 03 (244,78,3)
		public static Color _operationsColor = Color.FromHex("#F4C703"); // GOLD or YELLOW - COLOR GARRILIX F4 C7 03 (244,199,3)

		/// <summary>
		/// The role colors reuse existing palette values. Property and regional manager match
		/// _baseColor and _emphasisColor, maintenance matches _operationsColor, and billing matches
		/// _salesColor and _greenColor, so changing one of those does not change its twin.
		/// </summary>
		public static Color _propertyMgrColor = Color.FromHex("#03A9F4"); // Medium Blue - COLOR LIGHT BLUE  03 A9 F4 (3,169,244)
		public static Color _regionalMgrColor = Color.FromHex("#027FB7"); // MEDIUM BLUE - COLOR - 02 7F B7 (2,127,183)
		public static Color _maintenanceMgrColor = Color.FromHex("#F4C703"); // GOLD or YELLOW - COLOR GARRILIX F4 C7 03 (244,199,3)

		public static Color _primaryContactColor = Color.FromHex("#FA97DC"); // PINK - COLOR FA 97 DC (250,151,220)
		public static Color _billingContactColor = Color.FromHex("#567D02"); // GREEN - COLOR GARRILIX 56 7D 02 (86,125,2) 
		public static Color _clientContactColor = Color.FromHex("#FDCAED"); // LIGHT PINK - COLOR FD CA ED (253,202,237)

		public static Color _greenColor = Color.FromHex("#567D02"); // GREEN - COLOR GARRILIX 56 7D 02 (86,125,2) 
		public static Color _redColor = Color.FromHex("#F40331"); // RED - COLOR GARRILIX F4 03 31 (244,3,49)  


		/// <summary>
		/// These four codes are compile-time constants, so their values are copied into any code
		/// that uses them.
		/// </summary>
		public const int WI_DOCTYPE_ESTIMATE = 2;
		public const int WI_DOCTYPE_BIZ_CONTACT = 10;
		public const int WI_DOCTYPE_REMINDER = 32768;
		public const int WI_DOCTYPE_PROJECT_EVENT = 262152;

		/// <summary>
		/// From here on the codes are mutable static fields rather than const, so any code can
		/// reassign them at runtime and every later reader sees the new value.
		/// </summary>
		public static int WI_DOCTYPE_SVC_REQ = 2048;
		public static int WI_DOCTYPE_CONTRACT = 262144;
		public static int WI_DOCTYPE_SITE = 16;

		public static int WI_WFTYPE_CRM_SALES = 10001;
		public static int WI_WFTYPE_CRM_SERVICE = 10002;
		public static int WI_WFTYPE_CRM_BILLING = 10003;
		public static int WI_WFTYPE_CRM_OPERATIONS = 10004;

		public static int WI_WFTYPE_CRM_SALES_LEAD = 10007;
		public static int WI_WFTYPE_CRM_INITAL_SVC_REQ = 10008;
		public static int CRM_CLASS_SALESID = 1;
		public static int CRM_CLASS_SERVICEID = 2;
		public static int CRM_CLASS_BILLINGID = 3;
		public static int CRM_CLASS_OPERATIONSID = 4;
		public static int CRM_CLASS_HRID = 5;

		public static int CRM_ACTIVTY_CALL_IN = 1;
		public static int CRM_ACTIVTY_EMAIL_IN = 2;
		public static int CRM_ACTIVTY_TASK = 6;
		public static int CRM_ACTIVTY_TEXT_IN = 7;
		public static int CRM_ACTIVTY_SITE_VISIT = 8;
		public static int CRM_ACTIVTY_SOCIAL_MEDIA1 = 9;
		public static int CRM_ACTIVTY_SOCIAL_MEDIA2 = 10;
		public static int CRM_ACTIVTY_CALL_OUT = 11;
		public static int CRM_ACTIVTY_EMAIL_OUT = 12;
		public static int CRM_ACTIVTY_TEXT_OUT = 17;

		/// <summary>
		/// The 1000-range codes sit apart from the single activity codes above (1 to 17), so the
		/// two sets never collide.
		/// </summary>
		public static int CRM_ACTIVTY_BUSINES_CONTACTS = 1000;
		public static int CRM_ACTIVTY_ALL_CALLS = 1001;
		public static int CRM_ACTIVTY_ALL_EMAIL = 1002;
		public static int CRM_ACTIVTY_ALL_TEXT = 1017;
        public static int CRM_ACTIVTY_ALL_CALL_EMAIL_TEXT = 1032;
		public static int CRM_ACTIVTY_ALL_SITE_VISIT_APPT = 1033;
    }
}
