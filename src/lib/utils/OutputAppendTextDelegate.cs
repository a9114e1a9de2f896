/*
 * Same parameters as Common.OutputAppendText: the text and its level bits.
 */
namespace lib.utils
{
	public delegate void OutputAppendTextDelegate(string inText, uint inLevel);
}
