/*
 * Describes one forced address; FullAdress builds the text key that CommentForces compares with
 * symbol-table addresses in order to fill Symbol and Comment.
 */
using System.Runtime.CompilerServices;


namespace Sharp7
{
    /// <summary>
    /// A forced address together with its value, symbol and comment.
    /// </summary>
    public class ForceJob
    {
      
/// <summary>
/// Example: ForceType "M", ByteAdress 10 and BitAdress 3 give "M10.3"; with BitAdress null the
/// result is "M10".
/// </summary>
public string FullAdress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get

            {
                if (BitAdress == null)
                {
                    return $@"{ForceType}{ByteAdress}";
                }
                else
                {
                    return $@"{ForceType}{ByteAdress}.{BitAdress}";
                }
            }
        }
       
        public int ForceValue { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
       
        public string ForceType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
       
        public int ByteAdress { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
       
        /// <summary>
        /// Null means a byte-level address, so FullAdress gets no bit suffix.
        /// </summary>
        public int? BitAdress { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Set by CommentForces; it is "No symbol" when no row matches.
        /// </summary>
        public string Symbol { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string Comment { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
