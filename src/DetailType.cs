/*
 * The kinds of item that the detail page shows, numbered as the list models' type field.
 */
public enum DetailType
{
    BOOK = 0,
    BOOK_SET = 1
}
