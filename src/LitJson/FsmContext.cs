/*
 * Plain mutable holder for a return flag, two integer states and a Lexer.
 */
namespace LitJson
{
	internal class FsmContext
	{
		public bool Return;
		public int NextState;
		public Lexer L;
		public int StateStack;
	}
}
