/*
 * Kinds of rich-text element, with LinkEnd closing a link, and the kinds of XML tag from start and
 * end to CDATA, comment and instruction.
 */
using UnityEngine;

namespace FairyGUI.Utils
{
	/// <summary>
	/// HtmlElement.
	/// </summary>
	public enum HtmlElementType
	{
		Text,
		Link,
		Image,
		Input,
		Select,
		Object,
		LinkEnd
	}
}
namespace FairyGUI.Utils
{
	/// <summary>
	/// XMLTag Type.
	/// </summary>
	public enum XMLTagType
	{
		Start,
		End,
		Void,
		CDATA,
		Comment,
		Instruction
	}
}
