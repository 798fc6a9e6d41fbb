/*
 * A stored book: its list item plus row id, book ID and type.
 */
using APIFunctionModel;

public class LocalDataBean
{
    public MixBooks.ListItem data;
}

public class LocalDBBook : LocalDataBean
{
    public int id;
    public string bookID;
    public int type;
}
