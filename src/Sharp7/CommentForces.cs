using System.Linq;
using System.IO;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;

namespace Sharp7
{
    public class CommentForces
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<ForceJob> AddForceComments(string filepath, List<ForceJob> actualForces)
        {
            // Only a path ending in ".asc", in any letter case, is parsed. Any other path, or an
            // empty file, marks every force "No symbol".
            if (Path.GetExtension(filepath).ToLower() == ".asc")
            {
                string[] lines = ReadSymbols(filepath);
                if (lines.Length >= 1)
                {
                    List<SymbolTableRecord> rows = GetSymbolTable(lines);
                    List<ForceJob> forceringen = AddSymbolToForces(actualForces, rows);
                    return forceringen;
                }
            }
            return NoSymbol(actualForces);
        }
      
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<ForceJob> AddSymbolToForces(List<ForceJob> forceringen, List<SymbolTableRecord> symbolTable)
        {
            List<ForceJob> lijst = new List<ForceJob>();
            // Each force does a linear search of the table. If several rows share an address, the
            // first one in file order wins.
            foreach (ForceJob force in forceringen)
            {
                //get records
                var Item = symbolTable
                    .Where(s => s.Address == force.FullAdress).FirstOrDefault();

                ForceJob row = new ForceJob();
                // The returned list holds the caller's own ForceJob objects, so their Symbol and
                // Comment are changed in place.
                row = force;

                //Add comment if match
                if (Item != null)
                {
                    row.Symbol = Item.Symbol;
                    row.Comment = Item.Comment;
                }
                else
                {
                    row.Symbol = "No symbol";
                    row.Comment = "No symbol";
                }
                lijst.Add(row);
            }
            return lijst;

        }
      
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<SymbolTableRecord> GetSymbolTable(string[] lines)
        {
            List<SymbolTableRecord> lijst = new List<SymbolTableRecord>();
            foreach (string line in lines)
            {
                SymbolTableRecord record = new SymbolTableRecord();
                string[] columns = new string[10];
                // Every line, blank ones included, needs at least four tab-separated columns: 1 is
                // the address, 2 the symbol and 3 the comment. Column 0 is ignored. A shorter line
                // throws IndexOutOfRangeException.
                columns = line.Split('\t');
                record.Address = columns[1];
                record.Symbol = columns[2];
                record.Comment = columns[3];
                lijst.Add(record);
            }

            return lijst;
        }
      
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] ReadSymbols(string filepath)
        {
            string[] lines = File.ReadAllLines(filepath);
            return lines;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<ForceJob> NoSymbol(List<ForceJob> actualForces)
        {
            // This changes and returns the caller's list itself, not a copy.
            List<ForceJob> lijst = actualForces;
            foreach (var forc in lijst)
            {
                forc.Comment = "No symbol";
                forc.Symbol = "No symbol";
            }
            return lijst;
        }
    }
}
