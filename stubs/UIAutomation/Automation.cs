// Stand-in for Windows UI Automation (System.Windows.Automation), which Mono lacks.
// It holds only the types and members the six jobs use. There are no windows here to read,
// so every member that would read or act on a window throws PlatformNotSupportedException.
using System;
using System.Collections;

namespace System.Windows.Automation
{
    /// <summary>
    /// The real TreeScope also has Parent = 8, Ancestors = 16 and Subtree = 7, which this stub
    /// leaves out.
    /// </summary>
    [Flags]
    public enum TreeScope
    {
        Element = 1,
        Children = 2,
        Descendants = 4
    }

    public class AutomationProperty
    {
    }

    public class AutomationPattern
    {
    }

    public class ControlType
    {
        public static readonly ControlType Button = new ControlType();
        public static readonly ControlType MenuItem = new ControlType();
    }

    public class Condition
    {
    }

    public class PropertyCondition : Condition
    {
        /// <summary>
        /// This stub ignores both arguments and checks neither. The real PropertyCondition
        /// constructor throws ArgumentNullException when property is null, and it keeps the
        /// property and value for matching elements.
        /// </summary>
        public PropertyCondition(AutomationProperty property, object value)
        {
        }
    }

    public class ElementNotEnabledException : InvalidOperationException
    {
    }

    public sealed class AutomationElement
    {
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty();
        public static readonly AutomationProperty ClassNameProperty = new AutomationProperty();
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty();
        public static readonly AutomationProperty LocalizedControlTypeProperty = new AutomationProperty();

        private AutomationElement()
        {
        }

        public static AutomationElement FromHandle(IntPtr hwnd)
        {
            throw NoWindows();
        }

        public AutomationElement FindFirst(TreeScope scope, Condition condition)
        {
            throw NoWindows();
        }

        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            throw NoWindows();
        }

        public object GetCurrentPattern(AutomationPattern pattern)
        {
            throw NoWindows();
        }

        public void SetFocus()
        {
            throw NoWindows();
        }

        public AutomationElementInformation Current
        {
            get { throw NoWindows(); }
        }

        internal static Exception NoWindows()
        {
            return new PlatformNotSupportedException("Windows UI Automation is not available here");
        }

        public struct AutomationElementInformation
        {
            public string Name
            {
                get { throw NoWindows(); }
            }

            public string HelpText
            {
                get { throw NoWindows(); }
            }

            public string ClassName
            {
                get { throw NoWindows(); }
            }
        }
    }

    public class AutomationElementCollection : IEnumerable
    {
        private AutomationElementCollection()
        {
        }

        public IEnumerator GetEnumerator()
        {
            throw AutomationElement.NoWindows();
        }
    }

    public class InvokePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();

        private InvokePattern()
        {
        }

        public void Invoke()
        {
            throw AutomationElement.NoWindows();
        }
    }

    public class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();

        private ValuePattern()
        {
        }

        public ValuePatternInformation Current
        {
            get { throw AutomationElement.NoWindows(); }
        }

        public void SetValue(string value)
        {
            throw AutomationElement.NoWindows();
        }

        public struct ValuePatternInformation
        {
            public string Value
            {
                get { throw AutomationElement.NoWindows(); }
            }
        }
    }

    public class ExpandCollapsePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();

        private ExpandCollapsePattern()
        {
        }

        public void Expand()
        {
            throw AutomationElement.NoWindows();
        }
    }
}
