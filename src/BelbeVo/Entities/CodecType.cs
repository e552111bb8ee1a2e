/*
 * Pairs a codec name with its AVP value in two public fields.
 */
using RTP;
namespace BelbeVo.Entities
{
	public class CodecType
	{
		public string name;
		public AVP type;
		public CodecType(string name,AVP type)
		{
			this.name=name;
			this.type=type;
		}
	}
}
