namespace FairyGUI
{
    //<summary>
    //The state of character.
    //</summary>
    enum CharState
    {
        //initial state
        init = 0,
        //middle state
        middle = 1,
        //final state
        final = 2,
        //isolated state
        isolated = 3,
        //regard as a number, use western Arabic in the context
        number = 4,
    }
}
