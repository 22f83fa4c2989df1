using System.Collections.Generic;

namespace EW
{
	/// <summary>
	/// Splits a template into blocks: "&lt;% code %&gt;" is a Script block, "&lt;%= expression %&gt;" a
	/// Function block whose BlockName is the trimmed expression, and all other text a Content block.
	/// Parse fills the list; BlockID (1-based) selects the block that BlockType, BlockValue and
	/// BlockName read. A tag left unclosed sets PROJ.ProjErr and keeps the blocks before it.
	/// </summary>
	internal class AGPParser
	{
		/// <summary>
		/// Kind of a block
		/// </summary>
		internal enum AGBlockType
		{
			Content,
			Script,
			Function
		}

		// One block of the template
		private class AGBlock
		{
			internal AGBlockType BlockType = AGBlockType.Content;
			internal string BlockValue = string.Empty;
			internal string BlockName = string.Empty;
		}

		private const string TagStart = "<%";
		private const string TagEnd = "%>";
		private List<AGBlock> m_Blocks = new List<AGBlock>();
		private int m_BlockID = 0;

		// Parse a template
		internal void Parse(string src)
		{
			m_Blocks.Clear();
			m_BlockID = 0;
			if (string.IsNullOrEmpty(src))
				return;
			int pos = 0;
			while (pos < src.Length)
			{
				int start = src.IndexOf(TagStart, pos, System.StringComparison.Ordinal);
				if (start < 0)
				{
					AddContent(src.Substring(pos));
					break;
				}
				AddContent(src.Substring(pos, start - pos));
				int end = src.IndexOf(TagEnd, start + TagStart.Length, System.StringComparison.Ordinal);
				if (end < 0)
				{
					// Position is 0-based, the place of the opening tag in the template
					if (AGPVars.PROJ != null)
						AGPVars.PROJ.ProjErr = "Missing closing tag " + TagEnd + " for the tag at position " + start.ToString() + ".";
					return;
				}
				string code = src.Substring(start + TagStart.Length, end - start - TagStart.Length);
				var block = new AGBlock();
				if (code.StartsWith("="))
				{
					block.BlockType = AGBlockType.Function;
					block.BlockName = code.Substring(1).Trim();
					block.BlockValue = block.BlockName;
				}
				else
				{
					block.BlockType = AGBlockType.Script;
					block.BlockValue = code;
				}
				m_Blocks.Add(block);
				pos = end + TagEnd.Length;
			}
		}

		// Add a content block (empty text makes none)
		private void AddContent(string text)
		{
			if (string.IsNullOrEmpty(text))
				return;
			var block = new AGBlock();
			block.BlockType = AGBlockType.Content;
			block.BlockValue = text;
			m_Blocks.Add(block);
		}

		// Number of blocks
		internal int Count
		{
			get { return m_Blocks.Count; }
		}

		// Selected block (1-based)
		internal int BlockID
		{
			get { return m_BlockID; }
			set { m_BlockID = value; }
		}

		// Current block, null when BlockID is out of range
		private AGBlock CurrentBlock
		{
			get { return (m_BlockID >= 1 && m_BlockID <= m_Blocks.Count) ? m_Blocks[m_BlockID - 1] : null; }
		}

		// Type of the selected block
		internal AGBlockType BlockType
		{
			get { return (CurrentBlock == null) ? AGBlockType.Content : CurrentBlock.BlockType; }
		}

		// Text of the selected block (the code of a Script block, the expression of a Function block)
		internal string BlockValue
		{
			get { return (CurrentBlock == null) ? string.Empty : CurrentBlock.BlockValue; }
		}

		// Expression of a Function block ("" for the other types)
		internal string BlockName
		{
			get { return (CurrentBlock == null) ? string.Empty : CurrentBlock.BlockName; }
		}
	}
}
