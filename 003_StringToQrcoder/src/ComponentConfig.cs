/*
 * Holds the text to encode and the output path, which Component reads on each run.
 */
using ElviTor.Component;

namespace StringToQrcoder
{
	public class ComponentConfig
	{
		public InputType content { get; set; } = new InputType();
		public InputType filePath { get; set; } = new InputType();
	}
}
