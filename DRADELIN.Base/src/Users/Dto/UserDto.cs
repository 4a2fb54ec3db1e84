/*
 * Holds a user's id, last name, first name and FIO string for transfer.
 */
namespace DRADELIN.Base.Users.Dto
{
    public class UserDto
    {
        public long Id { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FIO { get; set; }
    }
}
