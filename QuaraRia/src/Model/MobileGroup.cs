/*
 * UserGroup names a user's group and its GroupType, whose Name User reads as the user's role.
 */
namespace QuaraRia.Model
{
    public class UserGroup
    {
        public string Name { get; set; }
        public GroupType GroupType { get; set; }
    }

    public class GroupType
    {
        public string Name { get; set; }
    }
}
