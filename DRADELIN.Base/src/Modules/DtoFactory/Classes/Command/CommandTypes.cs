/*
 * Kinds of commands a DTO can carry, with Unknown set to -1.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Classes.Command
{
	public enum CommandTypes
	{
		Unknown = -1,
		OpenCustomView = 0,
		OpenBaseView = 1,
		AddLinkToObject = 2
	}
}
