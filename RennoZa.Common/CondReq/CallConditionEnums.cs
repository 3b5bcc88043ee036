namespace RennoZa.Common.CondReq
{
    /// <summary>
    /// Kind of call condition (CallConditionDef.condType).
    /// </summary>
    public enum EnumCallConditionType
    {
        allCallHolded = 0
    }

    /// <summary>
    /// Action taken when a condition is met (CallConditionDef.nextAction).
    /// </summary>
    public enum EnumCallConditionAction
    {
        answer = 0,
        connect,
        connectVideo
    }
}
