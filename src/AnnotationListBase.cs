/*
 * Typed collection of AnnotationObject items bound to one Annotations owner. Add, Insert, Remove
 * and Clear all pass through CollectionBase hooks, which assign the owner to inserted items, tell
 * removed items they are deselected, and set the modified flag. HitTest walks the items from last
 * to first and returns the first that reports a hit.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DravoTec.NetIEClient.Annotation 
{
	#region AnnotationListBase
	public abstract class AnnotationListBase : CollectionBase, IDisposable 
	{
		protected AnnotationListBase(Annotations annotations) 
		{
			this.annotations = annotations;
		}

		#region fields

		Annotations annotations;
		/// <summary>
		/// Set by every insert, remove and clear; nothing in this class resets it.
		/// </summary>
		internal bool modified = false;

		#endregion

		#region properties

		internal virtual Annotations Annotations 
		{
			get { return this.annotations; }
			set { this.annotations = value; }
		}

		#endregion

		#region IDisposable members

		void IDisposable.Dispose()
		{
			// Disposes each item that supports it but leaves the items in the list.
			foreach(object obj in List)
			{
				IDisposable disp = obj as IDisposable;
				if (disp!=null)
					disp.Dispose();
			}
		}

		#endregion

		#region events

		/// <summary>
		/// The item is told it is no longer selected before it leaves the list.
		/// </summary>
		protected override void OnRemove(int index, object value) 
		{
			((AnnotationObject)value).OnSelectionChanged(false);
			base.OnRemove(index,value);
			modified = true;
		}
		protected override void OnInsert(int index, object value) 
		{
			base.OnInsert(index, value);
			AnnotationObject annObj = value as AnnotationObject;
			if (annObj != null) 
				annObj.SetOwner(annotations);
			modified = true;
		}
		protected override void OnClear() 
		{
			base.OnClear ();
			modified = true;
		}
		#endregion			

		#region methods

		public void Add(AnnotationObject annObj) 
		{
			List.Add(annObj);
		}
		public void Insert(int index, AnnotationObject annObj) 
		{
			List.Insert(index, annObj);
		}
		public void Remove(AnnotationObject annObj) 
		{
			List.Remove(annObj);
		}
		public bool Contains(AnnotationObject annObj) 
		{
			return List.Contains(annObj);
		}
		public AnnotationObject this[int n] 
		{
			get { return (AnnotationObject) (List[n]);  }
		}
		public void CopyTo(AnnotationObject[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(AnnotationObject annObject)
		{
			return this.List.IndexOf(annObject);
		}

		public AnnotationObject HitTest(Point ptMouse, ref HitFlag lpwHitState) 
		{
			AnnotationObject annObj = null;
			// Scanning from the end means later items take precedence over earlier ones where they
			// overlap.
			for(int i = this.Count-1; i>=0; --i) 
			{
				annObj = this[i];
				// Any positive HitFlag counts as a hit; the flag is written on every test, so
				// after a miss it holds the first item's result, and it is unchanged for an empty
				// list.
				if ((lpwHitState = annObj.HitTestPixel(ptMouse))>0) 
				{
					return annObj;
				}
			}
			return null;
		}
		#endregion
	}
	#endregion
}
