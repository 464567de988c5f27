/*
 * Converts between WPF Key values and the text forms used for key commands and timeouts. Keys are
 * rendered through the keyNames table, with shift and control written as '+' and '^'. Command
 * strings of the form "modifier+name" are split by splitCommand and resolved back to keys through
 * the case-insensitive namedKeys table. Timeouts are written as the timeout token followed by a
 * millisecond count and read back by parseTime, and isTimeValid additionally requires at least
 * minPresentationTime. Both tables and the minimum are built once in the static constructor before
 * any member can use them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace core.util
{
   public static class ParseUtil
   {
      /// <summary>
      /// Key-to-name table used only when rendering keys in toString. A key absent here is dropped
      /// from the output, and Key.Delete maps to an empty string, so it also adds nothing.
      /// </summary>
      private static readonly Dictionary<Key, string> keyNames;
      /// <summary>
      /// Name-to-key table used when parsing; because it ignores case, "f5" and "F5" both find
      /// Key.E. It is not an exact reverse of keyNames: it adds aliases such as "Alt" and "Esc" and
      /// has no entries for names like "A", "Sleep" or "InsertKey" that keyNames produces, so
      /// rendered text does not always parse back.
      /// </summary>
      private static readonly Dictionary<string, Key> namedKeys;

      /// <summary>
      /// Lower bound that isTimeValid applies to parsed timeouts, set in the static constructor.
      /// </summary>
      public static readonly TimeSpan minPresentationTime;

      /// <summary>
      /// Concatenates one fragment per key in argument order. For example, (LeftShift, A) gives
      /// "+F1" and (LeftCtrl, D3) gives "^Left". With no keys, or only Key.None, the result is
      /// empty.
      /// </summary>
      public static string toString(params Key[] keys)
      {
         var result = string.Empty;
         for (int i = 0; i < keys.Length; i++)
         {
            var key = keys[i];
            if (key == Key.None)
            {
               continue;
            }

            // Either shift key is written as '+', the same character that splitCommand and
            // getCommandString split on.
            if (key == Key.LeftShift || key == Key.RightShift)
            {
               result += "+";
               continue;
            }

            // Either control key is written as '^'.
            if (key == Key.LeftCtrl || key == Key.RightCtrl)
            {
               result += "^";
               continue;
            }

            // Keys without a table entry are skipped silently rather than causing a failure.
            if (keyNames.TryGetValue(key, out var name))
            {
               result += name;
            }
         }

         return result;
      }

      /// <summary>
      /// Writes the timeout token followed by the total milliseconds, so 250 ms becomes the token
      /// then "250". parseTime reads this form back through its after-token branch when the count
      /// is whole; a fractional count such as 1.5 ms produces text that int.TryParse rejects.
      /// </summary>
      public static string toString(TimeSpan timeout)
      {
         return $"{Prompts.getTimeoutToken()}{timeout.TotalMilliseconds}";
      }

      /// <summary>
      /// Returns the trimmed text after the last '+', or the whole trimmed string if there is no
      /// '+'. For example, "iep + F5" gives "F5" and "a+b+c" gives "c", whereas splitCommand
      /// rejects more than one '+'. command must not be null.
      /// </summary>
      public static string getCommandString(string command)
      {
         string[] array = command.Split('+');
         if (array.Length == 1)
         {
            return array[0].Trim();
         }
         else if (2 > array.Length)
         {
            return string.Empty;
         }
         else
         {
            return array[array.Length - 1].Trim();
         }
      }

      /// <summary>
      /// Parses "modifier+name" or a bare name, and accepts it only if the name appears in
      /// validCommands, compared without regard to case.
      /// </summary>
      public static bool parseKey(List<string> validCommands, string input, out Key controlKey, out Key commandKey)
      {
         controlKey = default(Key);
         commandKey = default(Key);
         // A zero result covers null or empty input, more than one '+', and an unrecognized
         // modifier.
         if (splitCommand(input, out controlKey, out var command) == 0)
         {
            return false;
         }

         Assert.assert(validCommands != null);
         // The command from splitCommand is already lower-case, so each entry is lowered before
         // the comparison. If this check fails, controlKey keeps the modifier that splitCommand
         // found even though the method returns false.
         if (validCommands.Find((string a) => a.ToLower() == command) == null)
         {
            return false;
         }

         // The final lookup decides the result. A name that passes the list check but has no
         // namedKeys entry returns false, with commandKey left as Key.None.
         return namedKeys.TryGetValue(command, out commandKey);
      }

      /// <summary>
      /// Same parsing as the overload above but without the list check, so any name in namedKeys is
      /// accepted; for example, "iep+F5" gives LeftCtrl and Key.E.
      /// </summary>
      public static bool parseKey(string input, out Key controlKey, out Key commandKey)
      {
         controlKey = default(Key);
         commandKey = default(Key);
         if (splitCommand(input, out controlKey, out var command) == 0)
         {
            return false;
         }

         return namedKeys.TryGetValue(command, out commandKey);
      }

      /// <summary>
      /// Splits input at '+' into an optional modifier and a lower-cased, trimmed command name.
      /// Returns how many parts were used (1 or 2), or 0 when the input is rejected, in which case
      /// key stays Key.None. Callers treat only 0 as failure.
      /// </summary>
      private static int splitCommand(string input, out Key key, out string command)
      {
         key = Key.None;
         command = null;
         if (input == null || input == string.Empty)
         {
            return 0;
         }

         string[] parts = input.Split('+');
         // Text with two or more '+' characters, such as "iep+a+b", yields three or more parts and
         // is rejected.
         if (parts.Length > 2)
         {
            return 0;
         }

         // A bare name sets no modifier. Whitespace-only input reaches this branch with an empty
         // command and still returns 1, leaving the namedKeys lookup to reject it.
         if (parts.Length == 1)
         {
            command = parts[0].Trim().ToLower();
            return parts.Length;
         }

         Assert.assert(parts.Length == 2);
         // The modifier is lower-cased before comparison, so "IEP" also selects LeftCtrl.
         string modifier = parts[0].Trim().ToLower();
         if (modifier == "iep")
         {
            key = Key.LeftCtrl;
         }
         else if (modifier == Prompts.getCommandToken())
         {
            // The command token from Prompts selects shift; it is compared against the lower-cased
            // modifier.
            key = Key.LeftShift;
         }
         else
         {
            // Any other modifier, including an empty one as in "+F5", rejects the input.
            return 0;
         }

         // A trailing '+' with nothing after it leaves an empty command, which still returns 2.
         command = parts[1].Trim().ToLower();
         return parts.Length;
      }

      /// <summary>
      /// True only when command parses to a timeout of at least minPresentationTime. "40" fails and
      /// "50" passes; a negative value such as "-5" parses but fails the bound.
      /// </summary>
      public static bool isTimeValid(string command)
      {
         TimeSpan minTimeout;
         if (parseTime(command, out minTimeout))
         {
            return minTimeout >= minPresentationTime;
         }
         else
         {
            return false;
         }
      }

      /// <summary>
      /// Reads a millisecond timeout with or without the timeout token. time must not be null,
      /// since IndexOf is called on it. On every failure path minTimeout stays TimeSpan.Zero.
      /// </summary>
      public static bool parseTime(string time, out TimeSpan minTimeout)
      {
         int paramIndex, value;
         string minString;

         minTimeout = TimeSpan.Zero;
         if ((paramIndex = time.IndexOf(Prompts.getTimeoutToken())) < 0)
         {
            // Without the token, the whole string must be an integer. int.TryParse allows
            // surrounding whitespace, so " 300 " gives 300 ms.
            if (int.TryParse(time, out value))
            {
               minTimeout = TimeSpan.FromMilliseconds(value);
               return true;
            }
            return false;
         }

         // With the token present, an integer before it wins and anything after it is ignored: 200
         // before the token and 500 after yields 200 ms.
         minString = time.Substring(0, paramIndex).Trim();
         if (int.TryParse(minString, out value))
         {
            minTimeout = TimeSpan.FromMilliseconds(value);
            return true;
         }

         // Otherwise the text after the token is used, so the token followed by 500 yields 500 ms,
         // which matches what toString(TimeSpan) writes.
         int start = paramIndex + Prompts.getTimeoutToken().Length;
         string maxString = time.Substring(start, time.Length - start).Trim();
         if (int.TryParse(maxString, out value))
         {
            minTimeout = TimeSpan.FromMilliseconds(value);
            return true;
         }

         // When neither side is an integer, an empty remainder after the token still counts as
         // success with a zero timeout (e.g. "abc" followed by the token); any other text fails.
         return maxString == string.Empty;
      }

      /// <summary>
      /// Runs once before the class is first used, filling both tables and the minimum; the members
      /// above only read them afterwards.
      /// </summary>
      static ParseUtil()
      {
         keyNames = new Dictionary<Key, string>
         {
            {
               Key.Space,
               "AltKey"
            },
            {
               Key.Return,
               "ARKey"
            },
            {
               Key.Escape,
               "Return"
            },
            {
               Key.Delete,
               string.Empty
            },
            {
               Key.Insert,
               "PackageKey"
            },
            {
               Key.Back,
               "Enter"
            },
            {
               Key.PageUp,
               "Pause"
            },
            {
               Key.PageDown,
               "CapsKey"
            },
            {
               Key.Home,
               "ASRKey"
            },
            {
               Key.End,
               "ICDKey"
            },
            {
               Key.A,
               "F1"
            },
            {
               Key.B,
               "F2"
            },
            {
               Key.C,
               "F3"
            },
            {
               Key.D,
               "F4"
            },
            {
               Key.E,
               "F5"
            },
            {
               Key.F,
               "F6"
            },
            {
               Key.G,
               "F7"
            },
            {
               Key.H,
               "F8"
            },
            {
               Key.I,
               "F9"
            },
            {
               Key.J,
               "F10"
            },
            {
               Key.K,
               "F11"
            },
            {
               Key.L,
               "F12"
            },
            {
               Key.M,
               "F13"
            },
            {
               Key.N,
               "F14"
            },
            {
               Key.O,
               "F15"
            },
            {
               Key.P,
               "F16"
            },
            {
               Key.Q,
               "F17"
            },
            {
               Key.R,
               "F18"
            },
            {
               Key.S,
               "F19"
            },
            {
               Key.T,
               "F20"
            },
            {
               Key.U,
               "F21"
            },
            {
               Key.V,
               "F22"
            },
            {
               Key.W,
               "F23"
            },
            {
               Key.X,
               "F24"
            },
            {
               Key.Y,
               "F25"
            },
            {
               Key.Z,
               "F26"
            },
            {
               Key.D0,
               "PageUp"
            },
            {
               Key.D1,
               "PageDown"
            },
            {
               Key.D2,
               "Home"
            },
            {
               Key.D3,
               "Left"
            },
            {
               Key.D4,
               "Up"
            },
            {
               Key.D5,
               "Right"
            },
            {
               Key.D6,
               "Down"
            },
            {
               Key.D7,
               "Select"
            },
            {
               Key.D8,
               "Print"
            },
            {
               Key.D9,
               "Execute"
            },
            {
               Key.NumPad0,
               "Sleep"
            },
            {
               Key.NumPad1,
               "A"
            },
            {
               Key.NumPad2,
               "B"
            },
            {
               Key.NumPad3,
               "C"
            },
            {
               Key.NumPad4,
               "D"
            },
            {
               Key.NumPad5,
               "E"
            },
            {
               Key.NumPad6,
               "F"
            },
            {
               Key.NumPad7,
               "G"
            },
            {
               Key.NumPad8,
               "H"
            },
            {
               Key.NumPad9,
               "I"
            },
            {
               Key.Add,
               "K"
            },
            {
               Key.OemPlus,
               "InsertKey"
            },
            {
               Key.Subtract,
               "L"
            },
            {
               Key.OemMinus,
               "DeleteKey"
            }
         };
         // OrdinalIgnoreCase makes lookups case-insensitive. parseKey relies on this because
         // splitCommand lower-cases the name while the keys here are mixed case.
         namedKeys = new Dictionary<string, Key>(StringComparer.OrdinalIgnoreCase)
         {
            {
               "AltKey",
               Key.Space
            },
            {
               "ARKey",
               Key.Return
            },
            {
               "Alt",
               Key.Return
            },
            {
               "Return",
               Key.Escape
            },
            {
               "Esc",
               Key.Delete
            },
            {
               "PackageKey",
               Key.Insert
            },
            {
               "Enter",
               Key.Back
            },
            {
               "Pause",
               Key.PageUp
            },
            {
               "CapsKey",
               Key.PageDown
            },
            {
               "ASRKey",
               Key.Home
            },
            {
               "ICDKey",
               Key.End
            },
            {
               "F1",
               Key.A
            },
            {
               "F2",
               Key.B
            },
            {
               "F3",
               Key.C
            },
            {
               "F4",
               Key.D
            },
            {
               "F5",
               Key.E
            },
            {
               "F6",
               Key.F
            },
            {
               "F7",
               Key.G
            },
            {
               "F8",
               Key.H
            },
            {
               "F9",
               Key.I
            },
            {
               "F10",
               Key.J
            },
            {
               "F11",
               Key.K
            },
            {
               "F12",
               Key.L
            },
            {
               "F13",
               Key.M
            },
            {
               "F14",
               Key.N
            },
            {
               "F15",
               Key.O
            },
            {
               "F16",
               Key.P
            },
            {
               "F17",
               Key.Q
            },
            {
               "F18",
               Key.R
            },
            {
               "F19",
               Key.S
            },
            {
               "F20",
               Key.T
            },
            {
               "F21",
               Key.U
            },
            {
               "F22",
               Key.V
            },
            {
               "F23",
               Key.W
            },
            {
               "F24",
               Key.X
            },
            {
               "F25",
               Key.Y
            },
            {
               "F26",
               Key.Z
            },
            {
               "PageUp",
               Key.D0
            },
            {
               "PageDown",
               Key.D1
            },
            {
               "Home",
               Key.D2
            },
            {
               "Left",
               Key.D3
            },
            {
               "Up",
               Key.D4
            },
            {
               "Right",
               Key.D5
            },
            {
               "Down",
               Key.D6
            },
            {
               "Select",
               Key.D7
            },
            {
               "Print",
               Key.D8
            },
            {
               "Execute",
               Key.D9
            },
            {
               "K",
               Key.Add
            },
            {
               "L",
               Key.Subtract
            }
         };
         minPresentationTime = TimeSpan.FromMilliseconds(50.0);
      }
   }
}
