/*
 * Implements a circular doubly linked list around a sentinel head node, taking its nodes from a
 * static pool shared by all lists. An empty list is just the head linked to itself. Each insert
 * splices a pooled node between two neighbours, each removal unlinks a node and returns it to the
 * pool, and both keep length in step. Indexes count from the node after head, and lookups walk the
 * links.
 */
using System;
using System.Collections;
using eb;

namespace App.Hubs
{
	public class NodeList
	{
		private static Stack nodePool = null;

		protected class Node
		{
			/// <summary>
			/// Refills the pool 100 nodes at a time when it is empty.
			/// </summary>
			public static Node GetNode( Node nPrev, Node nNext, Object value, NodeList owner )
			{
				if ( nodePool.Count == 0 )
				{
					for ( int a = 0; a < 100; a++ )
					{
						nodePool.Push(new Node());
					}
				}
				Node b = (Node)nodePool.Pop();
				return b.init(nPrev, nNext, value, owner);
			}

			public Node prev = null;
			public Node next = null;
			public Object val = null;
			private NodeList parent = null;
	
			private Node()
			{
			}
	
			/// <summary>
			/// With both neighbours given, the node is spliced in and counted. With neither, it
			/// becomes a self-linked sentinel, which is how head is made and why head is never
			/// counted.
			/// </summary>
			private Node init( Node nPrev, Node nNext, Object value, NodeList owner )
			{
				parent = owner;
				if ( nPrev != null && nNext != null )
				{
					prev = nPrev;
					next = nNext;
					next.prev = prev.next = this;
					parent.length++;
				}
				else
					prev = next = this;
				val = value;
				return this;
			}
	
			public Object Remove()
			{
				AssertHelper.Assert(this != parent.head);
				Object e = val;
				prev.next = next;
				next.prev = prev;
				nodePool.Push(this);
				parent.length--;
				return e;
			}
		}
		
		protected Node head = null;
		private int length = 0;
	
		public NodeList()
		{
			if (nodePool == null)
				nodePool = new Stack();
			head = Node.GetNode(null, null, null, this);
		}
	
		public void AddAll(ICollection a)
		{
			IEnumerator b = a.GetEnumerator();
			while ( b.MoveNext() )
				Add(b.Current);
		}

		/// <summary>
		/// Inserts after head, so the value becomes the first element.
		/// </summary>
		public void Add( object val )
		{
			Node.GetNode(head, head.next, val, this);
		}
	
		/// <summary>
		/// Inserts at position i: 0 puts the value first and Length() puts it last.
		/// </summary>
		public void Add( int i, object val )
		{
			Node a = head;
			for ( int b = 0; b < i; b++ )
				a = a.next;
			Node.GetNode(a, a.next, val, this);
		}
	
		public void AddLast( object val )
		{
			Node.GetNode(head.prev, head, val, this);
		}
	
		/// <summary>
		/// Compares by reference and removes only the first match; returns null when nothing
		/// matches.
		/// </summary>
		public object Remove( object val )
		{
			Node a = head.next;
			object b = null;
			for ( ; a != head ; a = a.next )
				if ( a.val == val )
				{
					b = a.Remove();
					break;
				}
			return b;
		}
	
		public object RemoveAt( int i )
		{
			Node a = head.next;
			for ( int b = 0; b < i; b++ )
				a = a.next;
			return a.Remove();
		}
	
		/// <summary>
		/// On an empty list head.prev is head itself, which Node.Remove's assertion rejects.
		/// </summary>
		public object RemoveLast()
		{
			return head.prev.Remove();
		}
	
		public object Get( int i )
		{
			Node a = head.next;
			for ( int b = 0; b < i; b++ )
				a = a.next;
			// An index equal to Length lands back on head and is caught here.
			AssertHelper.Assert(a != head);
			return a.val;
		}
	
		public int Length()
		{
			return length;
		}
	
		public Enumerator enumerator()
		{
			return new Enumerator(this);
		}
	
		public class Enumerator
		{
			private NodeList parent;
			private Node current;
		
			private Enumerator()
			{
			}

			public Enumerator( NodeList list )
			{
				parent = list;
				current = parent.head;
			}
		
			public bool HasNext()
			{
				return current.next != parent.head;
			}
		
			public object Next()
			{
				AssertHelper.Assert(HasNext());
				current = current.next;
				return current.val;
			}
		
			public object remove()
			{
				AssertHelper.Assert(current != parent.head);
				return current.Remove();
			}
		}
	}
}
