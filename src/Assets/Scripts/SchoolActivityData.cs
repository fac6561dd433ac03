/*
 * Plain holder for one school activity's ID, book, state and match list.
 */
using System.Collections.Generic;

public class SchoolActivityData
{
    public uint schoolActivityID;
    public uint bookID;
    public sbyte state;
    public List<BookMsg.SchoolActivityMatchInfo> listMatch = new List<BookMsg.SchoolActivityMatchInfo>();
}
