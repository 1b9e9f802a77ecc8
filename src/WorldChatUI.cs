/*
 * A world chat page whose private-chat data is rebuilt for each target. The sender fields are
 * copied from the current Player and the receiver fields from the arguments. The target label
 * shows the receiver's server and name.
 */
using UnityEngine;

/// <summary>
/// World chat page. PrepareChatToPlayer makes the next message a private one to that player.
/// </summary>
public class WorldChatUI : BaseUI
{
    public UILabel chatTargetLabel;
    public CommonChatData chatData;

    public void SetToPageShowState()
    {
        SetPageVisible(true);
    }

    public void PrepareChatToPlayer(int playerId, string playerName, int iconId, int vip, int serverId)
    {
        chatData = new CommonChatData();
        chatData.uid = Player.UID;
        chatData.playerName = Player.PlayerName;
        chatData.headIconId = Player.HeadIconId;
        chatData.serverId = Player.ServerId;
        chatData.chatType = ChatType.personal;
        chatData.receivePlayerId = playerId;
        chatData.receivePlayerName = playerName;
        chatData.receiveHeadIconId = iconId;
        chatData.receiveVip = vip;
        chatData.receiveServerId = serverId;
        // serverId 12 gives "12", then the server_short text, then a space and the player name.
        chatTargetLabel.text = string.Format("{0}{1} {2}", serverId, TextManager.GetText("server_short"), playerName);
    }
}
