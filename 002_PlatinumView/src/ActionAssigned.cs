namespace PlatinumView
{
    using System;

    /// <summary>
    /// Object to manage the action assigned randomly
    /// </summary>
    public class ActionAssigned
    {
        //Object to know to who action is assigned
        public int operatorHand;

        //Object to display the action assigned
        public string action;

    }
}
