/*
 * Fails validation when another bookmark node in the same folder already has the given name,
 * comparing case-insensitively. The value may be the name string or a node. The validated object
 * decides the folder: a node is checked against its Parent's nodes, and the new-bookmark dialog
 * against its SelectedFolder's nodes, reporting a required-folder message when no folder is
 * selected.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using evrorio.workspace.bookmark.abstracts;
using evrorio.workspace.bookmark.views;

namespace evrorio.workspace.bookmark.annotations {
  /// <summary> Bookmark Unique Checker </summary>
  [AttributeUsage( AttributeTargets.Property, AllowMultiple = false )]
  public sealed class BookmarkUniqueAttribute : ValidationAttribute {
    protected override ValidationResult IsValid( object value,
      ValidationContext validationContext )
    {
      string name;
      if ( value is string )
        name = (string)value;
      else if ( value is BookmarkNodeViewModel )
        name = ( (BookmarkNodeViewModel)value ).Name;
      else
        throw new ArgumentException( "", "value" );
      // For example, 'Docs ' becomes 'docs', which matches a sibling named 'DOCS'.
      name    = name.Trim().ToLower();
      var e   = false;
      BookmarkNodeViewModel node = null;
      if ( validationContext.ObjectInstance is BookmarkNodeViewModel )
      {
        node = (BookmarkNodeViewModel)validationContext.ObjectInstance;
        // Skipping the node itself lets a node keep its current name.
        e = node.Parent.Nodes.Any( x => x != node
          && x.Name.ToLower() == name );
      }
      else if ( validationContext.ObjectInstance is BookmarkNewDialogViewModel )
      {
        var obj = (BookmarkNewDialogViewModel)validationContext.ObjectInstance;
        node = obj.SelectedFolder;
        if ( node == null )
        {
          return new ValidationResult(
            "BookmarkNewDialog.Validation.SelectedFolder.Required", new[] { validationContext.MemberName } );
        }
        e = node.Nodes.Any( x => x != node && x.Name.ToLower() == name );
      }
      if ( node == null )
        throw new ArgumentException( "", "validationContext" );
      if ( e )
        return new ValidationResult( ( ErrorMessage ),
          new[] { validationContext.MemberName } );
      return ValidationResult.Success;
    }
  }
}
