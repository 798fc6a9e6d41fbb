/*
 * Where the reading is: a page of a book is recognised, or none is in view.
 */
public enum READ_STATE
{
    RECOGNITION,
    UNFOUND
}
