/*
 * Keeps a menu property as a list of choices and a selected index. SelectedMenuChoice converts
 * between the index and the text at that position. The index is not checked against the list when
 * it is set or when the list is replaced, so the bounds check happens only when SelectedMenuChoice
 * is read.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.Impl
{
  internal class MenuProperty : API.Interfaces.IMenuProperty
  {
    private System.Int32 m_index;
    private System.Collections.Generic.IList<System.String> m_choices = new System.Collections.Generic.List<System.String>();

    public MenuProperty(System.String name)
      : base(name)
    { }

    public override System.Int32 MenuSelection
    {
      get
      {
        return this.m_index;
      }

      set
      {
        this.m_index = value;
        // A negative value is first stored, then reset to 0 before the throw. Setting -3 therefore
        // leaves the selection at 0, not at its previous value, and raises an exception.
        if (m_index < 0)
        {
          m_index = 0;
          throw new System.Exception("Illegal index value " + value);
        }
      }
    }

    public override System.String SelectedMenuChoice
    {
      get
      {
        if (this.m_index >= 0 && this.m_index < this.m_choices.Count)
        {
          return this.m_choices[this.m_index];
        }
        else
        {
          throw new System.Exception("Index " + this.m_index + "is out of bounds in list of choices with size " + this.m_choices.Count);
        }
      }

      set
      {
        System.Boolean found = false;
        for (System.Int32 i = 0; i < this.m_choices.Count; i++)
        {
          // String CompareTo is culture-sensitive. The loop stops at the first match, so with
          // duplicate choices the lowest index wins.
          if (this.m_choices[i].CompareTo(value) == 0)
          {
            this.m_index = i;
            found = true;
            break;
          }
        }
        // If no choice matches, m_index keeps its previous value.
        if (!found)
        {
          throw new System.Exception("No choice item found with value: " + value);
        }
      }
    }

    public override System.Collections.Generic.IList<System.String> MenuChoices
    {
      get
      {
        return this.m_choices;
      }

      set
      {
        this.m_choices = value;
        // A null list is replaced with an empty one, so Count and indexing never meet null. The
        // old index is kept even if it now lies outside the list.
        if (this.m_choices == null)
        {
          this.m_choices = new System.Collections.Generic.List<System.String>();
        }
      }
    }
  }
}
