/// <summary>
/// Small enums for dialog styles, chat kinds and page states. FactionBattlePhase numbers from 1,
/// and FactionID declares no members.
/// </summary>
public enum ConfirmStyle
{
    Yes,
    YesNo,
    NoButton,
}

public enum XiaoChanStyle
{
    normal,
    naughty,
}

public enum ArrowState
{
    hidding,
    showing,
    loop,
}

public enum ChatType
{
    world,
    personal,
}

public enum ApplyPageState
{
    Applys,
    MyTeam,
    MyPKLogs,
}

// The server's faction-battle phase numbers.
public enum FactionBattlePhase
{
    Join = 1,
}

public enum FactionID
{
}
