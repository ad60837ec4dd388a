/*
 * Defines command codes as short constants, one per named command. A command is matched by its
 * value, not its name. Codes count up from 1 to 363, and 26 is never assigned. Related codes often
 * sit side by side, such as a request and its SUCCESS or FAILURE outcome, but many families are
 * split across the range. Because they are const, each value is compiled into the code that uses
 * it, so changing a value only takes effect where that code is rebuilt. The private constructor
 * stops the type from being instantiated.
 */
using UnityEngine;

namespace HotFix_Project {
	/// <summary>
	/// 与server协议统一 start
	/// </summary>
	public class ChannelCommandConstants {

		/// <summary>
		/// Values 1, 2 and 3 form one group: the check and its SUCCESS and FAILURE outcomes. Each
		/// value must stay unique across the class, because two names that share a value cannot be
		/// told apart once only the number is read back.
		/// </summary>
		public const short CHARACTER_NAME_REPEAT_CHECK = 1;

		public const short CHARACTER_NAME_REPEAT_CHECK_SUCCESS = 2;

		public const short CHARACTER_NAME_REPEAT_CHECK_FAILURE = 3;

		public const short GET_ACCOUNT_ALL_CHARACTERS = 4;

		public const short GET_WZ_PHYSICAL_AND_EQUIP = 5;

		public const short CHANGE_EQUIP = 6;

		/// <summary>
		/// The outcome codes for creating a character are not next to this one. NEW_CHAR_SUCCESS is
		/// 11 and the ERROR_NEW_CHAR_ codes run from 57 to 60, so look results up by name, never by
		/// an offset from 7.
		/// </summary>
		public const short NEW_CHAR = 7;

		/// <summary>
		/// Show notice box in center of the screen
		/// param: content
		/// </summary>
		public const short NOTICE_OK = 8;

		/// <summary>
		/// The notice codes are split. OK, error and confirm are 8, 9 and 10, while NOTICE_BLUE_OK
		/// is 25 and SHOW_FLOAT_NOTICE is 282.
		/// </summary>
		public const short NOTICE_ERROR = 9;

		/// <summary>
		/// Show panel with button confirm and cancel
		/// </summary>
		public const short NOTICE_CONFIRM = 10;

		public const short NEW_CHAR_SUCCESS = 11;

		/// <summary>
		/// Entering the game again uses separate codes, ENTER_GAME_AGAIN (213) and
		/// ENTER_GAME_AGAIN_ERROR (214), not this value.
		/// </summary>
		public const short ENTER_GAME = 12;

		/// <summary>
		/// 进入地图
		/// 把新人物显示在界面上
		/// </summary>
		public const short MAP_ENTER = 13;

		public const short MAP_LEAVE = 14;

		public const short PLAYER_MOVE = 15;

		/// <summary>
		/// Facing is chosen by which code is used: 16 for left and 17 for right. A swap of these
		/// two values would mirror every facing change.
		/// </summary>
		public const short FACE_TO_LEFT = 16;

		public const short FACE_TO_RIGHT = 17;

		public const short CHANGE_PLAYER_ACTION = 18;

		/// <summary>
		/// End of MAP_ENTER
		/// </summary>
		public const short RENDER_NEW_MAP = 19;

		public const short CHANGE_MAP = 20;

		public const short UPDATE_PLAYER_POSITION = 21;

		public const short CHANGE_MAP_ERROR = 22;

		public const short RENDER_ALL_MOB_IN_MAP = 23;

		public const short MOB_MOVE = 24;

		public const short NOTICE_BLUE_OK = 25;

		/// <summary>
		/// Value 26 is skipped between NOTICE_BLUE_OK (25) and this code (27). From here on, a code
		/// is one more than its 1-based position in the list; for example, the 26th constant
		/// declared has value 27.
		/// </summary>
		public const short CHECK_MOB_MOVE_POSITION = 27;

		public const short HIT_MOB = 28;

		public const short GET_SESSION_ID = 29;

		/// <summary>
		/// The timeout settings code, UPDATE_CLIENT_SEND_DATA_TIMEOUT_TIME, is 361, far from this
		/// value of 30.
		/// </summary>
		public const short HEART_BEAT = 30;

		public const short MOB_SHOW_DAMAGE = 31;

		public const short MOB_DIED = 32;

		public const short MOB_RELIVE = 33;

		public const short GAIN_EXP = 34;

		public const short DROP_ITEM = 35;

		public const short GET_ALL_DROP_ITEM = 36;

		public const short REMOVE_DROP_ITEM = 37;

		/// <summary>
		/// Pick-up has several codes: this one (38), PICK_UP_SELF (41), PICK_UP_NO_SELF (42) and
		/// PLAY_AUDIO_PICK_UP (64). Each is a separate value with no arithmetic link between them.
		/// </summary>
		public const short PICK_UP = 38;

		/// <summary>
		/// 当掉落的物品是属于抛物线的物品的时候才会广播，用于更新掉落物品的最下那个位置
		/// 实际位置可能会随地图变动而变化，重新计算获得
		/// </summary>
		public const short UPDATE_DROP_ITEM_POSITION = 39;

		public const short PUSH_CHAT_BOX_MESSAGE = 40;

		public const short PICK_UP_SELF = 41;

		public const short PICK_UP_NO_SELF = 42;

		public const short PLAYER_ATTACKED_BY_MOB = 43;

		public const short PLAYER_SHOW_DAMAGE = 44;

		public const short UPDATE_PLAYER_STATS_HP = 45;

		public const short PLAYER_DIED = 46;

		public const short DELETE_INVENTORY_ITEM = 47;

		public const short PLAYER_RELIVE_TO_NEAR_CITY = 48;

        public const short LEVEL_UP = 49;

        /// <summary>
        /// The four stat codes take consecutive values 50 to 53, in the order strength, dexterity,
        /// intelligence, luck. If a stat is ever picked by offset, 50 + 2 gives 52, the
        /// intelligence code, and reordering these lines would change that result.
        /// </summary>
        public const short UP_PLAYER_STATS_STRENGTH = 50;

		public const short UP_PLAYER_STATS_DEXTERITY = 51;

		public const short UP_PLAYER_STATS_INTELLIGENCE = 52;

		public const short UP_PLAYER_STATS_LUCK = 53;

        public const short REPEL_PLAYER_BY_MOB = 54;

        public const short USE_ITEM = 55;

		public const short HEAL_HP_BY_USE_ITEM = 56;

		public const short ERROR_NEW_CHAR_STAT_NOT_23 = 57;

		public const short ERROR_NEW_CHAR_EQUIP_ILLEGAL_MODIFIED = 58;

		public const short ERROR_NEW_CHAR_SAVE_FAILURE = 59;

        public const short ERROR_NEW_CHAR_NAME_TOO_LONG = 60;

        public const short UPDATE_MAP_SPAWN_POINT = 61;

        /// <summary>
        /// ENTER_MAP (62) and MAP_ENTER (13) are different codes despite their similar names, and
        /// so are OTHER_PLAYER_ENTER_MAP (78) and REENTER_MAP (339). Mixing them up compiles but
        /// selects another command.
        /// </summary>
        public const short ENTER_MAP = 62;

        public const short SPAWN_MOB = 63;

        public const short PLAY_AUDIO_PICK_UP = 64;

        public const short GET_ALL_INVENTORY_ITEM = 65;

        public const short ADD_ITEM_TO_INVENTORY = 66;

		public const short PLAY_AUDIO_USE_ITEM = 67;

        public const short ITEM_MOVE = 68;

        public const short EQUIP_DRESS = 69;

        public const short EQUIP_UNDRESS = 70;

        public const short PLAYER_CHAT = 71;

        /// <summary>
        /// NPC dialog codes are spread out: OPEN_NPC_WZ is 83, the box variants are 84 to 88 and
        /// 92, and the text and number boxes are 230 to 232.
        /// </summary>
        public const short OPEN_NPC = 72;
        public const short OPEN_SHOP = 73;

        /// <summary>
        /// Buying and selling each pair a request with a success code: 74 with 75, and 76 with 77.
        /// Buyback (355) and CLOSE_SHOP (343) sit far away.
        /// </summary>
        public const short SHOP_ITEM_BUY = 74;
        public const short SHOP_ITEM_BUY_SUCCESS = 75;
        public const short SHOP_ITEM_SELL = 76;
        public const short SHOP_ITEM_SELL_SUCCESS = 77;

        public const short OTHER_PLAYER_ENTER_MAP = 78;
        public const short OTHER_PLAYER_LEAVE_MAP = 79;
        public const short CHANGE_MOTION = 80;

        /// <summary>
        /// A true or false state is carried by choosing one of two codes, 81 for true and 82 for
        /// false, not by a separate flag value.
        /// </summary>
        public const short CHANGE_MAIN_CLIENT_TRUE = 81;
        public const short CHANGE_MAIN_CLIENT_FALSE = 82;

        public const short OPEN_NPC_WZ = 83;
        public const short OPEN_NPC_BOX_OK = 84;
        public const short OPEN_NPC_BOX_YES_NO = 85;
        public const short NPC_MORE_TALK = 86;
        public const short OPEN_NPC_BOX_NEXT = 87;
        public const short OPEN_NPC_BOX_NEXT_PREV = 88;
        /// <summary>
        /// The quest codes run from 89 to 95 without a gap. UPDATE_QUEST_KILL_MOB_COUNT is the
        /// exception, at 238.
        /// </summary>
        public const short RELOAD_ALL_QUEST = 89;
        public const short OPEN_QUEST = 90;
        public const short OPEN_QUEST_WZ = 91;
        public const short OPEN_NPC_BOX_ACCEPT_DECLINE = 92;
        public const short START_QUEST = 93;
        public const short END_QUEST = 94;
        public const short GIVE_UP_QUEST = 95;

        public const short CHANGE_MAP_BY_NPC = 96;

        public const short CHANGE_JOB_SUCCESS = 97;

        public const short GAIN_SP = 98;

        /// <summary>
        /// Refer to this constant exactly as spelled, with the mixed-case "All". C# names are
        /// case-sensitive, so RELOAD_ALL_SKILL would not resolve to it.
        /// </summary>
        public const short RELOAD_All_SKILL = 99;

        /// <summary>
        /// 技能升级弹出动画
        /// </summary>
        public const short SKILL_LEVEL_UP = 100;

        /// <summary>
        /// 在立正动作的时候，每tick给与加血加蓝的功能
        /// </summary>
        public const short FIXED_RATE_HEAL_HP_MP_BY_STAND_MOTION = 101;

        public const short USE_SKILL = 102;

        public const short SHOW_SKILL_BUFF_ICON = 103;

        public const short CANCEL_SKILL_BUFF_ICON = 104;

        public const short PLAY_SKILL_HIT_ANIMATION = 105;

        public const short SKILL_HIT_MOB = 106;

        /// <summary>
        /// The MP codes come well after their HP counterparts: stats MP is 107 against HP at 45,
        /// and the MP potion is 115 against HP at 56.
        /// </summary>
        public const short UPDATE_PLAYER_STATS_MP = 107;

        /// <summary>
        /// 找到自己的快捷键的位置，然后把技能技能记录过去
        /// </summary>
        public const short RELOAD_KEYBOARD = 108;

        /// <summary>
        /// 发送删除系统快捷键
        /// </summary>
        public const short REMOVE_SYSTEM_QUICK_KEY = 109;

        /// <summary>
        /// 删除一般的快捷键
        /// </summary>
        public const short REMOVE_NORMAL_QUICK_KEY = 110;

        /// <summary>
        /// 移动快捷键
        /// </summary>
        public const short MOVE_QUICK_KEY = 111;

        /// <summary>
        /// 再次使用快捷键
        /// </summary>
        public const short REUSE_QUICK_KEY = 112;

        /// <summary>
        /// 清空所有快捷键
        /// </summary>
        public const short CLEAR_ALL_QUICK_KEY = 113;

        /// <summary>
        /// 生成一个子弹并且在里面附带发送伤害的效果
        /// </summary>
        public const short SHOOT_BULLET = 114;

        public const short HEAL_MP_BY_USE_ITEM = 115;

        /// <summary>
        /// 生成技能球，没有伤害效果
        /// </summary>
        public const short SHOOT_SKILL_BALL = 116;

        /// <summary>
        /// 服务器端可以给mob添加buff
        /// </summary>
        public const short MOB_ADD_BUFF = 117;

        public const short MOB_CANCEL_BUFF = 118;

        public const short RESET_CHARACTER_4_STATS = 119;

        /// <summary>
        /// 现金商城
        /// </summary>
        public const short SHOP_ITEM_RECHARGE = 120;

        /// <summary>
        /// 购买成功
        /// </summary>
        public const short SHOP_ITEM_RECHARGE_SUCCESS = 121;

        /// <summary>
        /// Changing map involves several distinct codes: CHANGE_MAP (20), this one (122),
        /// CHANGE_MAP_BY_NPC (96), CHANGE_MAP_BY_PORTAL (183), CHANGE_MAP_UNLOCK (184) and
        /// PRE_CHANGE_CHANNEL (256).
        /// </summary>
        public const short PRE_CHANGE_MAP = 122;

        public const short ENTER_CASH_SHOP = 123;

        public const short EXIT_CASH_SHOP = 124;

        public const short UPDATE_ALL_INVENTORY_MAX_SLOT = 125;

        /// <summary>
        /// Cash shop purchases use their own pair, 126 and 127. These are different values from the
        /// ordinary shop pair, SHOP_ITEM_BUY (74) and SHOP_ITEM_BUY_SUCCESS (75).
        /// </summary>
        public const short CASH_SHOP_ITEM_BUY = 126;

        public const short CASH_SHOP_ITEM_BUY_SUCCESS = 127;

        /// <summary>
        /// 更新已购商品栏
        /// </summary>
        public const short CASH_SHOP_RELOAD_BOUGHT_INVENTORY = 128;

        /// <summary>
        /// 从已购物品栏移动道该账号的一般物品栏中
        /// </summary>
        public const short CASH_SHOP_BOUGHT_ITEM_MOVE_TO_INVENTORY = 129;

        /// <summary>
        /// 从一般物品栏中的东西移动到已经购买物品栏中
        /// </summary>
        public const short CASH_SHOP_INVENTORY_ITEM_MOVE_TO_BOUGHT = 130;

        /// <summary>
        /// 退货
        /// </summary>
        public const short CASH_SHOP_REBATE = 131;

        public const short CASH_SHOP_CHARGE = 132;

		/// <summary>
		/// 在地图上显示pet
		/// </summary>
		public const short PET_SPAWN = 133;

		/// <summary>
		/// 在地图上去掉pet
		/// </summary>
		public const short PET_UNSPAWN = 134;

		/// <summary>
		/// The party codes run from 135 to 140 here. PARTY_CHAT (167) and PARTY_CHANGE_BOSS (287)
		/// are declared elsewhere in the list.
		/// </summary>
		public const short PARTY_CREATE = 135;

		public const short PARTY_RELOAD = 136;

		public const short PARTY_WITHDRAW = 137;

		public const short PARTY_INVITE = 138;

		public const short PARTY_INVITE_AGREE = 139;

		/// <summary>
		/// 队长踢人
		/// </summary>
		public const short PARTY_KICK = 140;

		/// <summary>
		/// 播放战士的击打动画时，暂停播放
		/// </summary>
		public const short PLAYER_PAUSE_MOTION_ANIMATE = 141;

		public const short PLAYER_RELOAD_ALL = 142;

		/// <summary>
		/// 获得的经验的一部分属于队伍
		/// </summary>
		public const short GAIN_EXP_PARTY = 143;

		/// <summary>
		/// 显示当前人物的地图hp 蓝条 （组队）
		/// </summary>
		public const short SHOW_HP_MP_BAR = 144;

		public const short DELETE_HP_MP_BAR = 145;

		public const short FAME_UP = 146;

		public const short FAME_DOWN = 147;

		/// <summary>
		/// 邀请交易
		/// </summary>
		public const short TRADE_INVITE = 148;

		/// <summary>
		/// The trade codes fill 148 to 158 with no gap, from the invite through to TRADE_CHAT.
		/// </summary>
		public const short TRADE_INVITE_AGREE = 149;

		public const short TRADE_ITEM_ADD = 150;

		public const short TRADE_ITEM_REMOVE = 151;

		public const short TRADE_ITEM_PANEL_REFRESH_ITEMS = 152;

		public const short TRADE_MESO_UPDATE = 153;

		public const short TRADE_ITEM_PANEL_REFRESH_MESO = 154;

		public const short TRADE_CANCEL = 155;

		public const short TRADE_COMPLETE = 156;

		public const short TRADE_LOCK = 157;

		public const short TRADE_CHAT = 158;

		/// <summary>
		/// 掉钱
		/// </summary>
		public const short DROP_MESO = 159;

		public const short UPDATE_PLAYER_MOTION = 160;

		/// <summary>
		/// The friend codes are 161 to 166, while FRIEND_CHAT sits apart at 300.
		/// </summary>
		public const short FRIEND_ADD = 161;

		public const short FRIEND_ADD_AGREE = 162;

		/// <summary>
		/// character 退出之后刷新朋友数量，有消息通知的操作
		/// </summary>
		public const short FRIEND_LIST_REFRESH = 163;

		public const short FRIEND_OFFLINE_TO_ONLINE = 164;

		public const short FRIEND_ONLINE_TO_OFFLINE = 165;

		public const short FRIEND_DELETE = 166;

		public const short PARTY_CHAT = 167;

		public const short WHISPER_CHAT = 168;

		/// <summary>
		/// The trunk codes are 169 to 173. The list reload (274) and close (344) codes were
		/// assigned much later in the range.
		/// </summary>
		public const short OPEN_TRUNK = 169;

		public const short TRUNK_IN_COIN = 170;

		public const short TRUNK_OUT_COIN = 171;

		public const short TRUNK_PUT = 172;

		public const short TRUNK_GET = 173;

		public const short HIT_PLAYER = 174;

		public const short REPEL_PLAYER_BY_ME = 175;

		public const short SKILL_HIT_PLAYER = 176;

		public const short UPDATE_PK_POINT = 177;

		public const short CHANGE_PLAYER_NAME_COLOR_TO_GREY = 178;

		public const short STOP_ATTACK = 179;

		public const short USE_SKILL_CLEAR = 180;

		public const short PLAYER_ADD_BUFF = 181;

		public const short SPAWN_NPC = 182;

		public const short CHANGE_MAP_BY_PORTAL = 183;

		public const short CHANGE_MAP_UNLOCK = 184;

		/// <summary>
		/// 地图相关的特效还有声音相关的
		/// </summary>
		public const short SHOW_MAP_EFFECT = 185;

		/// <summary>
		/// 播放声音
		/// </summary>
		public const short PLAY_SOUND = 186;

		/// <summary>
		/// 播放环境音效
		/// </summary>
		public const short ENVIRONMENT_CHANGE = 187;

		public const short NPC_DISPOSE = 188;

		/// <summary>
		/// 开始事件计时器，更具使用的不同在后续添加枚举
		/// </summary>
		public const short START_EVENT_TIMER = 189;

		/// <summary>
		/// The auction codes occupy 190 to 198. Registration and cancellation each pair a request
		/// with the SUCCESS code one above it: 192 with 193, and 195 with 196.
		/// </summary>
		public const short ENTER_AUCTION_SHOP = 190;

		public const short EXIT_AUCTION_SHOP = 191;

		/// <summary>
		/// 拍卖行出售登记
		/// </summary>
		public const short AUCTION_SHOP_SELL_REGISTRATION = 192;

		public const short AUCTION_SHOP_SELL_REGISTRATION_SUCCESS = 193;

		public const short AUCTION_SHOP_RELOAD_SELLING_INVENTORY = 194;

		public const short AUCTION_SHOP_CANCEL_SELL = 195;

		public const short AUCTION_SHOP_CANCEL_SELL_SUCCESS = 196;

		/// <summary>
		/// 拍卖行查询
		/// </summary>
		public const short AUCTION_SHOP_SEARCH_SELLING_ITEMS = 197;

		public const short AUCTION_SHOP_ITEM_BUY = 198;

		/// <summary>
		/// 获得点卷钻石
		/// </summary>
		public const short GAIN_CASH_POINT = 199;

		public const short PLAY_SKILL_EFFECT_ANIMATION = 200;

		public const short PLAY_SKILL_AFFECTED_ANIMATION = 201;

		public const short PLAY_TELEPORT_ANIMATION = 202;

		public const short PLAYER_TELEPORT = 203;

		/// <summary>
		/// 检查距离，如果不满足的话，驱赶使用技能的角色
		/// </summary>
		public const short SKILL_RANGE_CHECK = 204;

		/// <summary>
		/// 因为中毒导致的掉血效果
		/// </summary>
		public const short MOB_SHOW_DAMAGE_POISON = 205;

		/// <summary>
		/// mob付出最后一击，这个时候播放mob的最后一击卡着播放，等玩家击中之后再播放
		/// </summary>
		public const short MOB_TRIGGER_FINAL_ATTACK = 206;

		public const short PLAYER_TRIGGER_FINAL_ATTACK = 207;

		public const short UPDATE_CLIENT_MAX_HP_MP = 208;

		public const short PLAYER_FAR_DISTANCE_REPEL_MOB = 209;

		public const short PLAYER_FAR_DISTANCE_REPEL_PLAYER = 210;

		public const short DELETE_BULLET_OR_SKILL_BALL = 211;

		/// <summary>
		/// The name checks for new characters are split between 1 to 3 at the top of the list and
		/// this error code at 212.
		/// </summary>
		public const short CHARACTER_NAME_CHECK_ERROR = 212;

		public const short ENTER_GAME_AGAIN = 213;

		public const short ENTER_GAME_AGAIN_ERROR = 214;

		public const short PLAYER_HIGH_FALL_DAMAGE = 215;

		public const short PLAYER_CHANGE_FACE = 216;

		public const short PLAYER_ATTACKED_BY_TRAP = 217;

		public const short SIT_SEAT = 218;

		/// <summary>
		/// response has enchantment option
		/// </summary>
		public const short USE_UPGRADE_STAR_SCROLL = 219;

		public const short USE_POTENTIAL_SCROLL = 220;

		public const short USE_EQUIP_SCROLL = 221;

		public const short PLAY_ROOT_EFFECT_FOLDER_ANIMATION = 222;

		public const short FADE_OUT = 223;

		public const short RESET_AP_SUCCESS = 224;

		public const short INVENTORY_EXPANSION = 225;

		public const short CHANGE_FACE = 226;

		public const short CHANGE_HAIR = 227;

		/// <summary>
		/// 监控是否是后台暂停状态
		/// </summary>
		public const short UPDATE_BACKSTAGE_PAUSE_STATE = 228;

		public const short UPDATE_ATTACK_PATTERN_ID = 229;

		/// <summary>
		/// 通过对话修改名字，发送到server 再发送到client
		/// </summary>
		public const short OPEN_NPC_BOX_GET_TEXT = 230;

		/// <summary>
		/// 通过对话修改等级，发送到server 再发送到client
		/// </summary>
		public const short OPEN_NPC_BOX_GET_NUMBER = 231;

		public const short OPEN_NPC_BOX_SET_TEXT = 232;

        public const short USE_GOLD_HAMMER = 233;

		public const short MAKE_BODY_TRANSLUCENCE = 234;

		/// <summary>
		/// （全部账号和设备的统一UID）
		/// </summary>
		public const short DEVICE_UID = 235;

		public const short EXIT_CLIENT = 236;

		/// <summary>
		/// 说明只是地图内传送，不改变场景
		/// </summary>
		public const short MAP_INNER_TELEPORT = 237;

		public const short UPDATE_QUEST_KILL_MOB_COUNT = 238;

		public const short ILLEGAL_PROGRAM_DETECTION = 239;

	    public const short CHANGE_MOB_MOTION = 240;

		public const short TELEPORT_RELOAD_ALL = 241;

		public const short TELEPORT_REGISTER = 242;

		public const short TELEPORT_DELETE = 243;

		public const short TELEPORT_MOVE_TO_PLAYER = 244;

		public const short TELEPORT_MOVE_TO_MAP = 245;

		public const short PET_MOVE = 246;

		public const short PET_CHANGE_MOTION = 247;

		public const short PET_UPDATE_POSITION = 248;

		public const short PLAY_TELEPORT_ANIMATION_ANCHORED_POSITION = 249;

		public const short PLAY_PET_WARP_ANIMATION = 250;

		/// <summary>
		/// 计算一件物品被谁可以拾取的时候，排除宠物的拾取功能
		/// </summary>
		public const short PET_NOT_PICK_UP_MASTER_DROP_LITTER = 251;

		public const short PET_LEARN_SKILL = 252;

		public const short PET_RELOAD_ALL_SKILL = 253;

		public const short GET_ALL_PET_SKILL_FOR_SHOW_ITEM_DETAIL = 254;

		/// <summary>
		/// At 255 this is the largest code that fits in an unsigned byte. Every later code, from
		/// 256 on, depends on the short type used here, which holds values up to 32767.
		/// </summary>
		public const short IS_OPEN_PK = 255;

		/// <summary>
		/// 在切换地图的时候，如果是切换频道，进一步影响到显示的player
		/// </summary>
		public const short PRE_CHANGE_CHANNEL = 256;

		public const short REACTOR_TRIGGER_BY_HIT = 257;

		public const short REACTOR_TRIGGER_BY_DROP_ITEM = 258;

		public const short PLAY_HIT_REACTOR_ANIMATION = 259;

		public const short REACTOR_DIED = 260;

		public const short SPAWN_REACTOR = 261;

		/// <summary>
		/// Names such as this end in a number that is part of the identifier and has no relation to
		/// the constant's value, which here is 262.
		/// </summary>
		public const short RELOAD_SKILL_BUFF_STATE_1111002 = 262;

		public const short PLAY_SKILL_FINISH_ANIMATION = 263;

		public const short SPAWN_PORTAL_BY_SKILL_2311002 = 264;

		public const short CHANGE_MAP_BY_DOOR_SKILL_2311002 = 265;

		public const short CHANGE_MOTION_BY_SPAWN_SKILL = 266;

		public const short SKILL_RANGE_CHECK_4211006 = 267;

		public const short DELETE_CHARACTER = 268;

		public const short DELETE_CHARACTER_SUCCESS = 269;

		/// <summary>
		/// （机器人验证码系统）
		/// </summary>
		public const short OPEN_MACRO_PANEL = 270;

		public const short MACRO_REFRESH_VERIFICATION_CODE_IMAGE = 271;

		public const short MACRO_VERIFY_HANDLE = 272;

		public const short SESSION_ID_HASH_CODE = 273;

		public const short RELOAD_TRUNK_ITEM_LIST = 274;

		public const short UPDATE_FPS = 275;

		public const short MOB_SHOOT_SKILL_BALL = 276;

		public const short PLAYER_ATTACKED_BY_MOB_SKILL = 277;

		public const short PLAY_MOB_SKILL_HIT_ANIMATION = 278;

		/// <summary>
		/// 整理物品栏的指令
		/// </summary>
		public const short SORT_OUT_INVENTORY_ITEM = 279;

		public const short ITEM_PROTECTOR = 280;

		public const short MOB_SKILL_AREA_CHECK = 281;

		public const short SHOW_FLOAT_NOTICE = 282;

		public const short SHOW_ITEM_BUFF_ICON = 283;

		public const short OPEN_CHANGE_HAIR_PREVIEW_PANEL = 284;

		public const short OPEN_CHANGE_FACE_PREVIEW_PANEL = 285;

		/// <summary>
		/// 公会相关的指令
		/// </summary>
		public const short SHOW_GUILD_NAME = 286;

		/// <summary>
		/// This party code is placed inside the guild block, which runs from 286 to 299.
		/// </summary>
		public const short PARTY_CHANGE_BOSS = 287;

		public const short GUILD_RELOAD = 288;

		public const short GUILD_INVITE = 289;

		public const short GUILD_INVITE_AGREE = 290;

		public const short GUILD_KICK = 291;

		public const short GUILD_WHERE = 292;

		public const short GUILD_POSITION_UP = 293;

		public const short GUILD_POSITION_DOWN = 294;

		public const short GUILD_CHANGE_NOTICE = 295;

		public const short GUILD_WITHDRAW = 296;

		public const short GUILD_MEMBER_OFFLINE_TO_ONLINE = 297;

		public const short GUILD_MEMBER_ONLINE_TO_OFFLINE = 298;

		public const short GUILD_CHAT = 299;

		public const short FRIEND_CHAT = 300;

		public const short OPEN_GUILD_MAKE_MARK_PANEL = 301;

		public const short PLAY_MOB_EFFECT_ANIMATION = 302;

		/// <summary>
		/// Each mob movement axis pairs a set code with the _GET code one above it: 304 with 305
		/// for Y, 306 with 307 for X, and 308 with 309 for facing.
		/// </summary>
		public const short MOB_CONTROL = 303;

		public const short MOB_MOVE_Y = 304;

		public const short MOB_MOVE_Y_GET = 305;

		public const short MOB_MOVE_X = 306;

		public const short MOB_MOVE_X_GET = 307;

		public const short MOB_MOVE_FACING_CHANGE = 308;

		public const short MOB_MOVE_FACING_GET = 309;

		public const short CASH_SHOP_RELOAD_VOUCHER_POINT = 310;

		public const short FIXED_RATE_HEAL_HP_BY_SKILL_1320008 = 311;

		public const short FIXED_RATE_ADD_BUFF_BY_SKILL_1320009 = 312;

		public const short PLAYER_RELIVE_BY_SKILL_2321006 = 313;

		public const short PLAY_SKILL_SPECIAL_ANIMATION = 314;

		public const short PLAYER_RELIVE_BY_ITEM_5510000 = 315;

		public const short MOB_HP_CHANGE = 316;

		/// <summary>
		/// Both summon families share one layout of four consecutive values: the base code, then
		/// CHECK, HIT and CHANGE_MOTION. For example, this family is 317 to 320 and the 5211001
		/// family is 348 to 351.
		/// </summary>
		public const short USE_SKILL_SUMMON_3111002 = 317;

		public const short USE_SKILL_SUMMON_3111002_CHECK = 318;

		public const short USE_SKILL_SUMMON_3111002_HIT = 319;

		public const short USE_SKILL_SUMMON_3111002_CHANGE_MOTION = 320;

		public const short PLAY_SKILL_PREPARE_ANIMATION = 321;

		public const short SKILL_HANDLE_2221006 = 322;

		public const short PLAY_SKILL_BALL_ANIMATION_2221006 = 323;

		public const short KARMA_SCISSORS = 324;

		/// <summary>
		/// The ranking codes come in seven PANEL and PAGE pairs from 325 to 338. Each PANEL value
		/// is odd and its PAGE value is the next even number.
		/// </summary>
		public const short OPEN_RANK_EVENT_PASS_TIME_PANEL = 325;

		public const short OPEN_RANK_EVENT_PASS_TIME_PAGE = 326;

		public const short OPEN_RANK_LEVEL_PANEL = 327;

		public const short OPEN_RANK_LEVEL_PAGE = 328;

		public const short OPEN_RANK_LEVEL_AND_JOB_PANEL = 329;

		public const short OPEN_RANK_LEVEL_AND_JOB_PAGE = 330;

		public const short OPEN_RANK_MESO_PANEL = 331;

		public const short OPEN_RANK_MESO_PAGE = 332;

		public const short OPEN_RANK_FAME_PANEL = 333;

		public const short OPEN_RANK_FAME_PAGE = 334;

		public const short OPEN_RANK_GUILD_SUM_LEVEL_PANEL = 335;

		public const short OPEN_RANK_GUILD_SUM_LEVEL_PAGE = 336;

		public const short OPEN_RANK_LEVEL_AND_JOB_ID_PANEL = 337;

		public const short OPEN_RANK_LEVEL_AND_JOB_ID_PAGE = 338;

		public const short REENTER_MAP = 339;

		public const short PLAY_SKILL_KEYDOWN_ANIMATION = 340;

		public const short UPDATE_MAP_BORDER = 341;

		public const short PLATFORM = 342;

		public const short CLOSE_SHOP = 343;

		public const short CLOSE_TRUNK = 344;

		public const short SHOW_WINDOW_TOP_MESSAGE = 345;

		public const short UPDATE_ENERGY_BAR_5110001 = 346;

		public const short REMOVE_NPC = 347;

		public const short USE_SKILL_SUMMON_5211001 = 348;

		public const short USE_SKILL_SUMMON_5211001_CHECK = 349;

		public const short USE_SKILL_SUMMON_5211001_HIT = 350;

		public const short USE_SKILL_SUMMON_5211001_CHANGE_MOTION = 351;

		public const short CLEAR_SKILL_COOL_TIME_BY_SKILL_5121010 = 352;

		public const short MOB_USE_SKILL = 353;

		public const short PLAY_SKILL_SPECIAL_ANIMATION_2121001 = 354;

		/// <summary>
		/// Buyback belongs with the shop codes 74 to 77 by name, but its value is 355.
		/// </summary>
		public const short SHOP_ITEM_BUYBACK = 355;

		public const short CUSTOM_UI_UPLOAD = 356;

		public const short CUSTOM_UI_DOWNLOAD = 357;

		/// <summary>
		/// 打开换衣间
		/// </summary>
		public const short OPEN_CHANGE_SKIN_PREVIEW_PANEL = 358;

		public const short OPEN_URL = 359;

		/// <summary>
		/// 写完换衣间就要告诉server保存当前的穿着信息
		/// </summary>
		public const short CHANGE_SKIN = 360;

		/// <summary>
		/// 通知客户端向服务器发送消息，心跳超时的时间等配置信息
		/// </summary>
		public const short UPDATE_CLIENT_SEND_DATA_TIMEOUT_TIME = 361;

		public const short OPEN_AUTO_ATTACK_MONSTER_PANEL = 362;

		/// <summary>
		/// At 363 this is the highest value in use. A code appended after it would take 364, while
		/// 26 remains unassigned below.
		/// </summary>
		public const short RELOAD_MOB_BOOK = 363;

		private ChannelCommandConstants() {}
	}
}
