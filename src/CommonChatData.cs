/// <summary>
/// 发送聊天请求使用的结构数据
/// </summary>
public class CommonChatData
{
	public int uid;				//玩家uid
	public string playerName;	//玩家名字
	public int headIconId;		//uid玩家的头像ID
	public int vip;				//uid玩家VIP等级
	public string words;		//聊天内容
	public long time;			//聊天时间

	public int serverId;		//uid玩家的serverId 

	/// <summary>
	/// Defaults to the world channel, so the channel must be set explicitly for any other kind of
	/// message.
	/// </summary>
	public ChatType chatType = ChatType.world;	//chatType 聊天频道类型

	/// <summary>
	/// The receive fields are only for private messages and stay zero or null otherwise.
	/// </summary>
	public int receivePlayerId;	//当聊天类型为私聊系统，接收人的UID
	public string receivePlayerName;//当聊天类型为私聊系统，接收人的名字
	public int receiveHeadIconId;	//当聊天类型为私聊系统，接收人的头像ID
	public int receiveVip;			//当聊天类型为私聊系统，接收人的VIP等级
	public int receiveServerId;		//当聊天类型为私聊系统，接收人的ServerId
}
