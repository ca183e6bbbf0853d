/*
 * A plain data holder for one parameter's fields, plus a TreeViewItem reference; it has no logic
 * of its own.
 */
using Parameters.Interface;
using System.Windows.Controls;
using CommonData.EnumTypes;

namespace ParametersTool;

public class ParameterItem
{
    public int Id { get; set; }
    public string Reference { get; set; }
    public string Name { get; set; }
    public bool IsValidated { get; set; }
    public ParameterKind Kind { get; set; }
    public Unit Unit { get; set; }
    public object Value { get; set; }
    public string Comments { get; set; }
    public TreeViewItem InTreeViewItem { get; set; }
}
