/*
 * Holds one symbol-table row: Address, Symbol and Comment come from the second, third and fourth
 * tab-separated columns of a line, and Address is matched against ForceJob.FullAdress.
 */
using System.Runtime.CompilerServices;

namespace Sharp7
{
    public class SymbolTableRecord
    {
        public string Symbol { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string Address { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string Comment { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    }
}
