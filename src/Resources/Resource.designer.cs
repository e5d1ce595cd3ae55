#pragma warning disable 1591
[assembly: global::Android.Runtime.ResourceDesignerAttribute("BravaTra.Droid.Resource", IsApplication=true)]

namespace BravaTra.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Animation
		{
			// aapt resource value: 0x7F010000
			public const int aways_throb = 2130771968;
		}

		public partial class Array
		{
			// aapt resource value: 0x7F020000
			public const int replies_fun = 2130837504;

			// aapt resource value: 0x7F020001
			public const int replies_generic = 2130837505;
		}

		public partial class Color
		{
			// aapt resource value: 0x7F030000
			public const int greenToolbarTint = 2130903040;

			// aapt resource value: 0x7F030001
			public const int orangeToolbarTint = 2130903041;

			// aapt resource value: 0x7F030002
			public const int redToolbarTint = 2130903042;
		}

		public partial class Drawable
		{
			// aapt resource value: 0x7F040000
			public const int away_off = 2130968576;

			// aapt resource value: 0x7F040001
			public const int away_pause = 2130968577;

			// aapt resource value: 0x7F040002
			public const int check_off = 2130968578;

			// aapt resource value: 0x7F040003
			public const int ic_drawer_about = 2130968579;

			// aapt resource value: 0x7F040004
			public const int ic_drawer_apps = 2130968580;

			// aapt resource value: 0x7F040005
			public const int ic_drawer_feedback = 2130968581;

			// aapt resource value: 0x7F040006
			public const int ic_drawer_privacy = 2130968582;

			// aapt resource value: 0x7F040007
			public const int ic_drawer_replies = 2130968583;

			// aapt resource value: 0x7F040008
			public const int ic_drawer_settings = 2130968584;

			// aapt resource value: 0x7F040009
			public const int ic_info = 2130968585;

			// aapt resource value: 0x7F04000A
			public const int ic_launcher = 2130968586;

			// aapt resource value: 0x7F04000B
			public const int ic_menu_white_24dp = 2130968587;

			// aapt resource value: 0x7F04000C
			public const int ic_notification = 2130968588;

			// aapt resource value: 0x7F04000D
			public const int ic_stat_user_forward = 2130968589;

			// aapt resource value: 0x7F04000E
			public const int ic_stat_user_pause = 2130968590;

			// aapt resource value: 0x7F04000F
			public const int ic_stat_user_paused = 2130968591;

			// aapt resource value: 0x7F040010
			public const int warning = 2130968592;
		}

		public partial class Id
		{
			// aapt resource value: 0x7F050000
			public const int animated_logo = 2131034112;

			// aapt resource value: 0x7F050001
			public const int application = 2131034113;

			// aapt resource value: 0x7F050002
			public const int application_icon = 2131034114;

			// aapt resource value: 0x7F050003
			public const int applications_list = 2131034115;

			// aapt resource value: 0x7F050004
			public const int autoRepliesCheckbox1 = 2131034116;

			// aapt resource value: 0x7F050005
			public const int away_off_button = 2131034117;

			// aapt resource value: 0x7F050006
			public const int away_pause_button = 2131034118;

			// aapt resource value: 0x7F050007
			public const int background_error = 2131034119;

			// aapt resource value: 0x7F050008
			public const int background_layout = 2131034120;

			// aapt resource value: 0x7F050009
			public const int background_off = 2131034121;

			// aapt resource value: 0x7F05000A
			public const int background_still = 2131034122;

			// aapt resource value: 0x7F05000B
			public const int cancelButton = 2131034123;

			// aapt resource value: 0x7F05000C
			public const int checkbox_dnt = 2131034124;

			// aapt resource value: 0x7F05000D
			public const int completeButton = 2131034125;

			// aapt resource value: 0x7F05000E
			public const int debug_stats_percent_layout = 2131034126;

			// aapt resource value: 0x7F05000F
			public const int drawer_about = 2131034127;

			// aapt resource value: 0x7F050010
			public const int drawer_apps = 2131034128;

			// aapt resource value: 0x7F050011
			public const int drawer_feedback = 2131034129;

			// aapt resource value: 0x7F050012
			public const int drawer_layout = 2131034130;

			// aapt resource value: 0x7F050013
			public const int drawer_privacy = 2131034131;

			// aapt resource value: 0x7F050014
			public const int drawer_replies = 2131034132;

			// aapt resource value: 0x7F050015
			public const int drawer_settings = 2131034133;

			// aapt resource value: 0x7F050016
			public const int error_application_access_layout = 2131034134;

			// aapt resource value: 0x7F050017
			public const int error_applications_info_button = 2131034135;

			// aapt resource value: 0x7F050018
			public const int error_body = 2131034136;

			// aapt resource value: 0x7F050019
			public const int error_gps_info_button = 2131034137;

			// aapt resource value: 0x7F05001A
			public const int error_gps_layout = 2131034138;

			// aapt resource value: 0x7F05001B
			public const int error_notification_info_button = 2131034139;

			// aapt resource value: 0x7F05001C
			public const int error_notification_layout = 2131034140;

			// aapt resource value: 0x7F05001D
			public const int feedbackSubmit = 2131034141;

			// aapt resource value: 0x7F05001E
			public const int groupLanguage = 2131034142;

			// aapt resource value: 0x7F05001F
			public const int info_label = 2131034143;

			// aapt resource value: 0x7F050020
			public const int inputEmail = 2131034144;

			// aapt resource value: 0x7F050021
			public const int inputFeedback = 2131034145;

			// aapt resource value: 0x7F050022
			public const int inputName = 2131034146;

			// aapt resource value: 0x7F050023
			public const int layout_state_error = 2131034147;

			// aapt resource value: 0x7F050024
			public const int layout_state_normal = 2131034148;

			// aapt resource value: 0x7F050025
			public const int muteAudio = 2131034149;

			// aapt resource value: 0x7F050026
			public const int nav_view = 2131034150;

			// aapt resource value: 0x7F050027
			public const int ownReplyInput = 2131034151;

			// aapt resource value: 0x7F050028
			public const int ownReplyInputLayout = 2131034152;

			// aapt resource value: 0x7F050029
			public const int playSounds = 2131034153;

			// aapt resource value: 0x7F05002A
			public const int play_reply = 2131034154;

			// aapt resource value: 0x7F05002B
			public const int privacy_policy = 2131034155;

			// aapt resource value: 0x7F05002C
			public const int radioLanguageFr = 2131034156;

			// aapt resource value: 0x7F05002D
			public const int radioLanguageNl = 2131034157;

			// aapt resource value: 0x7F05002E
			public const int replyRadioGroup = 2131034158;

			// aapt resource value: 0x7F05002F
			public const int reply_fun = 2131034159;

			// aapt resource value: 0x7F050030
			public const int reply_generic = 2131034160;

			// aapt resource value: 0x7F050031
			public const int reply_own = 2131034161;

			// aapt resource value: 0x7F050032
			public const int select_all = 2131034162;

			// aapt resource value: 0x7F050033
			public const int settings_language = 2131034163;

			// aapt resource value: 0x7F050034
			public const int settings_notifications = 2131034164;

			// aapt resource value: 0x7F050035
			public const int settings_replies = 2131034165;

			// aapt resource value: 0x7F050036
			public const int showStatus = 2131034166;

			// aapt resource value: 0x7F050037
			public const int state_image = 2131034167;

			// aapt resource value: 0x7F050038
			public const int switch_onoff = 2131034168;

			// aapt resource value: 0x7F050039
			public const int toolbar = 2131034169;
		}

		public partial class Layout
		{
			// aapt resource value: 0x7F060000
			public const int About = 2131099648;

			// aapt resource value: 0x7F060001
			public const int Application = 2131099649;

			// aapt resource value: 0x7F060002
			public const int Applications = 2131099650;

			// aapt resource value: 0x7F060003
			public const int Main = 2131099651;

			// aapt resource value: 0x7F060004
			public const int Onboarding = 2131099652;

			// aapt resource value: 0x7F060005
			public const int Privacy = 2131099653;

			// aapt resource value: 0x7F060006
			public const int Replies = 2131099654;

			// aapt resource value: 0x7F060007
			public const int feedback_done = 2131099655;

			// aapt resource value: 0x7F060008
			public const int feedback_processing = 2131099656;

			// aapt resource value: 0x7F060009
			public const int home = 2131099657;

			// aapt resource value: 0x7F06000A
			public const int send_feedback = 2131099658;

			// aapt resource value: 0x7F06000B
			public const int settings = 2131099659;
		}

		public partial class Menu
		{
			// aapt resource value: 0x7F070000
			public const int nav_menu_drawer = 2131165184;
		}

		public partial class Raw
		{
			// aapt resource value: 0x7F080000
			public const int activity = 2131230720;

			// aapt resource value: 0x7F080001
			public const int completed_trip = 2131230721;

			// aapt resource value: 0x7F080002
			public const int cycling0 = 2131230722;

			// aapt resource value: 0x7F080003
			public const int cycling100 = 2131230723;

			// aapt resource value: 0x7F080004
			public const int cycling60 = 2131230724;

			// aapt resource value: 0x7F080005
			public const int cycling75 = 2131230725;

			// aapt resource value: 0x7F080006
			public const int cycling80 = 2131230726;

			// aapt resource value: 0x7F080007
			public const int cycling85 = 2131230727;

			// aapt resource value: 0x7F080008
			public const int cycling90 = 2131230728;

			// aapt resource value: 0x7F080009
			public const int cycling95 = 2131230729;

			// aapt resource value: 0x7F08000A
			public const int driving = 2131230730;

			// aapt resource value: 0x7F08000B
			public const int driving0 = 2131230731;

			// aapt resource value: 0x7F08000C
			public const int driving100 = 2131230732;

			// aapt resource value: 0x7F08000D
			public const int driving60 = 2131230733;

			// aapt resource value: 0x7F08000E
			public const int driving75 = 2131230734;

			// aapt resource value: 0x7F08000F
			public const int driving80 = 2131230735;

			// aapt resource value: 0x7F080010
			public const int driving85 = 2131230736;

			// aapt resource value: 0x7F080011
			public const int driving90 = 2131230737;

			// aapt resource value: 0x7F080012
			public const int driving95 = 2131230738;

			// aapt resource value: 0x7F080013
			public const int pausing = 2131230739;

			// aapt resource value: 0x7F080014
			public const int public_transport = 2131230740;

			// aapt resource value: 0x7F080015
			public const int public_transport_check = 2131230741;

			// aapt resource value: 0x7F080016
			public const int public_transport_detection = 2131230742;

			// aapt resource value: 0x7F080017
			public const int shuttingdown = 2131230743;

			// aapt resource value: 0x7F080018
			public const int startsup = 2131230744;

			// aapt resource value: 0x7F080019
			public const int still = 2131230745;

			// aapt resource value: 0x7F08001A
			public const int waiting = 2131230746;

			// aapt resource value: 0x7F08001B
			public const int walking = 2131230747;
		}

		public partial class String
		{
			// aapt resource value: 0x7F090000
			public const int about_text = 2131296256;

			// aapt resource value: 0x7F090001
			public const int accept_label = 2131296257;

			// aapt resource value: 0x7F090002
			public const int app_name = 2131296258;

			// aapt resource value: 0x7F090003
			public const int application_access_body = 2131296259;

			// aapt resource value: 0x7F090004
			public const int application_access_title = 2131296260;

			// aapt resource value: 0x7F090005
			public const int auto_replies_checkbox = 2131296261;

			// aapt resource value: 0x7F090006
			public const int back_home_label = 2131296262;

			// aapt resource value: 0x7F090007
			public const int cancel_label = 2131296263;

			// aapt resource value: 0x7F090008
			public const int decline_label = 2131296264;

			// aapt resource value: 0x7F090009
			public const int do_not_track_label = 2131296265;

			// aapt resource value: 0x7F09000A
			public const int error_access_application = 2131296266;

			// aapt resource value: 0x7F09000B
			public const int error_access_gps = 2131296267;

			// aapt resource value: 0x7F09000C
			public const int error_access_notification = 2131296268;

			// aapt resource value: 0x7F09000D
			public const int error_text = 2131296269;

			// aapt resource value: 0x7F09000E
			public const int facebookmessenger = 2131296270;

			// aapt resource value: 0x7F09000F
			public const int feedback_busy_text = 2131296271;

			// aapt resource value: 0x7F090010
			public const int feedback_done_text = 2131296272;

			// aapt resource value: 0x7F090011
			public const int feedback_email_hint = 2131296273;

			// aapt resource value: 0x7F090012
			public const int feedback_name_hint = 2131296274;

			// aapt resource value: 0x7F090013
			public const int feedback_text_hint = 2131296275;

			// aapt resource value: 0x7F090014
			public const int gps_access_body = 2131296276;

			// aapt resource value: 0x7F090015
			public const int gps_access_title = 2131296277;

			// aapt resource value: 0x7F090016
			public const int main_text = 2131296278;

			// aapt resource value: 0x7F090017
			public const int message_language_radio_button_fr = 2131296279;

			// aapt resource value: 0x7F090018
			public const int message_language_radio_button_nl = 2131296280;

			// aapt resource value: 0x7F090019
			public const int notification_access_body = 2131296281;

			// aapt resource value: 0x7F09001A
			public const int notification_access_title = 2131296282;

			// aapt resource value: 0x7F09001B
			public const int notification_action_pause = 2131296283;

			// aapt resource value: 0x7F09001C
			public const int notification_action_resume = 2131296284;

			// aapt resource value: 0x7F09001D
			public const int notification_status_collecting_speed_samples = 2131296285;

			// aapt resource value: 0x7F09001E
			public const int notification_status_complete = 2131296286;

			// aapt resource value: 0x7F09001F
			public const int notification_status_pause = 2131296287;

			// aapt resource value: 0x7F090020
			public const int notification_status_start = 2131296288;

			// aapt resource value: 0x7F090021
			public const int notifications_checkbox_mute_audio = 2131296289;

			// aapt resource value: 0x7F090022
			public const int notifications_checkbox_play_sounds = 2131296290;

			// aapt resource value: 0x7F090023
			public const int notifications_checkbox_show_status = 2131296291;

			// aapt resource value: 0x7F090024
			public const int onboarding_text = 2131296292;

			// aapt resource value: 0x7F090025
			public const int own_reply_hint = 2131296293;

			// aapt resource value: 0x7F090026
			public const int preview_reply_label = 2131296294;

			// aapt resource value: 0x7F090027
			public const int privacy_policy = 2131296295;

			// aapt resource value: 0x7F090028
			public const int reply_fun_label = 2131296296;

			// aapt resource value: 0x7F090029
			public const int reply_generic_label = 2131296297;

			// aapt resource value: 0x7F09002A
			public const int reply_own_label = 2131296298;

			// aapt resource value: 0x7F09002B
			public const int section_about = 2131296299;

			// aapt resource value: 0x7F09002C
			public const int section_applications = 2131296300;

			// aapt resource value: 0x7F09002D
			public const int section_feedback = 2131296301;

			// aapt resource value: 0x7F09002E
			public const int section_privacy = 2131296302;

			// aapt resource value: 0x7F09002F
			public const int section_replies = 2131296303;

			// aapt resource value: 0x7F090030
			public const int section_settings = 2131296304;

			// aapt resource value: 0x7F090031
			public const int selectall = 2131296305;

			// aapt resource value: 0x7F090032
			public const int settings_header = 2131296306;

			// aapt resource value: 0x7F090033
			public const int settings_language = 2131296307;

			// aapt resource value: 0x7F090034
			public const int settings_notifications = 2131296308;

			// aapt resource value: 0x7F090035
			public const int settings_replies = 2131296309;

			// aapt resource value: 0x7F090036
			public const int submit_label = 2131296310;

			// aapt resource value: 0x7F090037
			public const int whatsapp = 2131296311;
		}

		public partial class Style
		{
			// aapt resource value: 0x7F0A0000
			public const int Theme_App_Fullscreen = 2131361792;

			// aapt resource value: 0x7F0A0001
			public const int Theme_App_Main = 2131361793;

			// aapt resource value: 0x7F0A0002
			public const int Theme_App_Other = 2131361794;
		}
	}
}
#pragma warning restore 1591
