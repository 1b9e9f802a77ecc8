using System.Collections.Generic;

/// <summary>
/// The player's faction battle team: its members and the site it stands on.
/// </summary>
public class FactionBattleMyInfo
{
    public List<FactionBattleTeamMember> members = new List<FactionBattleTeamMember>();
    public int sitePosX;
    public int sitePosY;
}

/// <summary>
/// The faction battle map's cells by position; a cell the server did not describe has type 0.
/// </summary>
public class FactionBattleMap
{
    private Dictionary<string, FactionBattleMapCell> cells = new Dictionary<string, FactionBattleMapCell>();

    public FactionBattleMapCell GetMapCell(int x, int y)
    {
        string key = x + "_" + y;
        if (!cells.ContainsKey(key))
        {
            cells[key] = new FactionBattleMapCell();
        }
        return cells[key];
    }
}

public class FactionBattleMapCell
{
    public int strongholdType;
}
