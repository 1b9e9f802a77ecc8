/// <summary>
/// Holds one world-channel message; it carries no avatar, VIP, server or channel fields.
/// </summary>
public class WorldChatData 
{
	public int uid;				//玩家uid
	public string playerName;	//玩家名字
	public string words;		//聊天内容
	public long time;			//聊天时间
}
