using System;

/// <summary>
/// Army info page; Event_EnterQueue tells of a page entering its queue.
/// </summary>
public class ArmyInfoUI : BaseUI
{
    public Action<BaseUI> Event_EnterQueue;
}
