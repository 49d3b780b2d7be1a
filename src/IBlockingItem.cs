namespace Quaronix.Flex
{
	/// <summary>
	/// Something that can stop a piece from moving: another piece or a wall. Callers tell the kinds
	/// apart by their runtime type.
	/// </summary>
	public interface IBlockingItem
	{
	}
}
