/*
 * Fills Symbol and Comment on each ForceJob from a tab-separated .asc symbol table, matching a
 * force's FullAdress to a row's Address. When the path doesn't end in .asc, or the file has no
 * lines, every force gets "No symbol" in both fields instead. The ForceJob objects passed in are
 * changed in place.
 */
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
            // The extension check ignores case, so .ASC is accepted; the file is not opened for
            // any other extension.
            if (Path.GetExtension(filepath).ToLower() == ".asc")
            {
                string[] lines = ReadSymbols(filepath);
                // An empty file falls through to NoSymbol.
                if (lines.Length >= 1)
                {
                    List<SymbolTableRecord> rows = GetSymbolTable(lines);
                    return AddSymbolToForces(actualForces, rows);
                }
            }
            return NoSymbol(actualForces);
        }
      
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<ForceJob> AddSymbolToForces(List<ForceJob> forceringen, List<SymbolTableRecord> symbolTable)
        {
            List<ForceJob> lijst = new List<ForceJob>();
            // Matching uses exact, case-sensitive string equality; when addresses are duplicated,
            // the first row in file order wins.
            foreach (ForceJob force in forceringen)
            {
                //get records
                var match = symbolTable
                    .Where(s => s.Address == force.FullAdress).FirstOrDefault();


                //Add comment if match
                if (match != null)
                {
                    force.Symbol = match.Symbol;
                    force.Comment = match.Comment;
                }
                else
                {
                    force.Symbol = "No symbol";
                    force.Comment = "No symbol";
                }
                // The new list holds the same ForceJob objects, already updated.
                lijst.Add(force);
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
                // Column 0 is skipped; a line with fewer than four tab-separated columns,
                // including a blank line, throws IndexOutOfRangeException.
                string[] columns = line.Split('\t');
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
            return File.ReadAllLines(filepath);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<ForceJob> NoSymbol(List<ForceJob> actualForces)
        {
            foreach (var forc in actualForces)
            {
                forc.Comment = "No symbol";
                forc.Symbol = "No symbol";
            }
            // Returns the same list instance it was given.
            return actualForces;
        }
    }
}
