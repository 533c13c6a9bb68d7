/*
 * Prints values to the console as a chain of calls: O() makes an instance, each P overload writes
 * one value with no separator and returns that instance so the next call can follow, and Lf ends
 * the line. Arrays are written as "[ a,b,c ]", an empty array as "[]" and a null array as
 * "<null>". No state is kept between calls, so a chain only controls the order in which the text
 * is written.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace evnerel
{
    namespace fusion
    {
         public class Debug
         {
             /// <summary>
             /// Builds a new instance on every call. The class has no fields, so any instance
             /// behaves the same as any other.
             /// </summary>
             public static Debug O() { return new Debug(); }

             public Debug P(String val)
             {
                 Console.Write("{0}", val);
                 return this;
             }
    
             public Debug P(int val)
             {
                 Console.Write("{0}", val);
                 return this;
             }
    
             public Debug P(long val)
             {
                 Console.Write("{0}", val);
                 return this;
             }
    
             public Debug P(double val)
             {
                 Console.Write("{0}", val);
                 return this;
             }
    
             public Debug P(bool val)
             {
                 // Writes lowercase "true" or "false" instead of the capitalised text that
                 // Console.Write gives for a bool.
                 Console.Write((val ? "true" : "false"));
                 return this;
             }
    
             public Debug Lf()
             {
                 Console.WriteLine("");
                 return this;
             }
    
             public Debug P(double[] val)
             {
                 if (val == null)
                     Console.Write("<null>");
                 else if (val.Length > 0) {
                     // The first element is written together with the opening bracket, and each
                     // later element gets a leading comma, so no comma trails the last one. For
                     // example, {1.5, 2, 3} prints "[ 1.5,2,3 ]".
                     Console.Write("[ {0}", val[0]);
                     for (int i = 1; i < val.Length; ++i)
                         Console.Write(",{0}", val[i]);
                     Console.Write(" ]");
                 }
                 else
                     Console.Write("[]");
                 return this;
             }

             /// <summary>
             /// Uses the same layout and the same null and empty cases as the double[] overload.
             /// For example, {4, 5} prints "[ 4,5 ]".
             /// </summary>
             public Debug P(int[] val)
             {
                 if (val == null)
                     Console.Write("<null>");
                 else if (val.Length > 0) {
                     Console.Write("[ {0}", val[0]);
                     for (int i = 1; i < val.Length; ++i)
                         Console.Write(",{0}", val[i]);
                     Console.Write(" ]");
                 }
                 else
                     Console.Write("[]");
                 return this;
             }

             /// <summary>
             /// Follows the same layout as the other array overloads.
             /// </summary>
             public Debug P(long[] val)
             {
                 if (val == null)
                     Console.Write("<null>");
                 else if (val.Length > 0) {
                     Console.Write("[ {0}", val[0]);
                     for (int i = 1; i < val.Length; ++i)
                         Console.Write(",{0}", val[i]);
                     Console.Write(" ]");
                 }
                 else
                     Console.Write("[]");                     
                 return this;
             }
         }
    }
}
