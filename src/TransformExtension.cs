/*
 * Extension methods for Unity Transform and RectTransform that set single parts of position,
 * scale, rotation and size, search the hierarchy for children or components, and destroy children.
 * The component and layer walks use an explicit Stack<Transform> instead of recursion. They borrow
 * that stack from a small static pool through ClaimStack and hand it back through ReleaseStack
 * when the walk ends. Lookups by name at any depth use a fresh Queue for breadth-first order. Many
 * setters return the transform so calls can be chained, and the 2D flip methods let an IScaleOwner
 * component handle mirroring when one is present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace Evnonex
{
    public static class TransformExtension
    {
        /// <summary>
        /// sizeDelta is the size relative to the anchor rectangle, so this equals the on-screen
        /// width only when the horizontal anchors coincide. The height is kept, and the assigned
        /// vector is returned.
        /// </summary>
        public static Vector2 SetSizeDeltaWidth(this RectTransform rt, float width)
        {
            var new_size = new Vector2(width, rt.sizeDelta.y);
            rt.sizeDelta = new_size;
            return new_size;
        }
        public static Vector2 SetSizeDeltaHeight(this RectTransform rt, float height)
        {
            var new_size = new Vector2(rt.sizeDelta.x, height);
            rt.sizeDelta = new_size;
            return new_size;
        }
        /// <summary>
        /// Moves only along x in anchored space and keeps y. SetAnchoredY below does the same for
        /// y.
        /// </summary>
        public static Vector2 SetAnchoredX(this RectTransform rt,float newx)
        {
            Vector2 newpos = new Vector2(newx, rt.anchoredPosition.y);
            rt.anchoredPosition = newpos;
            return newpos;
        }
        public static Vector2 SetAnchoredY(this RectTransform rt,float newy)
        {
            Vector2 newpos = new Vector2(rt.anchoredPosition.x, newy);
            rt.anchoredPosition = newpos;
            return newpos;
        }
        /// <summary>
        /// Unity overloads == for its objects, so a transform that is already destroyed also counts
        /// as null here and is skipped. Destroy itself is deferred until the end of the current
        /// frame.
        /// </summary>
        public static void SafeDestroy(this Transform t)
        {
            if (t != null) UnityEngine.Object.Destroy(t.gameObject);
        }
        /// <summary>
        /// Calls work with each direct child and its sibling index. childCount is read once before
        /// the loop, so the callback is expected to leave the number of children unchanged.
        /// </summary>
        public static void ForEach1Depth(this Transform t,Action<Transform,int> work)
        {
            int ChildCount = t.childCount;
            for (int index = 0; index < ChildCount; index++)
            {
                work(t.GetChild(index), index);
            }
        }
        /// <summary>
        /// Walks parent links from t up to the root, collecting names leaf-first, then appends them
        /// in reverse so the root comes first. For Canvas &gt; Panel &gt; Button called on Button,
        /// names holds Button, Panel, Canvas and is appended from index 2 down to 0, each segment
        /// formed from the "/{0}" pattern.
        /// </summary>
        public static string GetHierachyString(this Transform t)
        {
            var go = t;
            List<string> names = new List<string>();
            StringBuilder sb = new StringBuilder();
            names.Add(t.name);
            while (go.parent != null)
            {
                names.Add(go.parent.name);
                go = go.parent;
            }
            for(int i = names.LastIndex();i >= 0; i--)
            {
                sb.AppendFormat("/{0}".Form(names[i]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// TransformPoint applies this transform's position, rotation and scale. The Vector2
        /// overloads below widen the input to z = 0 and drop the z of the result.
        /// </summary>
        public static Vector3 LocalToWorld(this Transform t,Vector3 local)
        { 
            return t.TransformPoint(local);
        }

        public static Vector2 LocalToWorld(this Transform t,Vector2 local)
        {
            return (Vector2)t.TransformPoint(local);
        }
        /// <summary>
        /// Inverse of LocalToWorld: InverseTransformPoint undoes position, rotation and scale.
        /// </summary>
        public static Vector3 WorldToLocal(this Transform t,Vector3 world)
        {
            return t.InverseTransformPoint(world);
        }
        public static Vector2 WorldToLocal(this Transform t,Vector2 world)
        {
            return (Vector2)t.InverseTransformPoint(world);
        }
#region stack pool
        /// <summary>
        /// Shared by the stack-based walks below. A walk claims a stack, and ReleaseStack clears it
        /// and pushes it back so later walks reuse it instead of allocating. The capacity of 4 only
        /// presizes the pool, which grows if more stacks are released.
        /// </summary>
        private static Stack<Stack<Transform>> stackPools = new Stack<Stack<Transform>>(4);
        /// <summary>
        /// Reuses a pooled stack when one is available and otherwise allocates one. The caller owns
        /// the claimed stack until it calls ReleaseStack.
        /// </summary>
        private static Stack<Transform> ClaimStack()
        {
            if (stackPools.Count > 0)
            {
                return stackPools.Pop();
            }
            return new Stack<Transform>();
        }
        /// <summary>
        /// Clearing before pooling means a reused stack starts empty and holds no Transform
        /// references from the previous walk.
        /// </summary>
        private static void ReleaseStack(Stack<Transform> s)
        {
            s.Clear();
            stackPools.Push(s);
        }
#endregion
        /// <summary>
        /// Depth-first search over all descendants, excluding t itself. Each descendant's T is
        /// appended to result, which is not cleared first, and the method returns how many this
        /// call added. Siblings are pushed in index order and popped last-first, so with children A
        /// then B, B and its whole subtree are visited before A. Matches nested under other matches
        /// are still collected.
        /// </summary>
        public static int GetComponentsInChildrenExcludeSelf<T>(this Transform t, List<T> result) where T : class
        {
            int added = 0;
            Stack<Transform> que = ClaimStack();
            int childCount = t.childCount;
            for (int i = 0; i < childCount; i++)
            {
                que.Push(t.GetChild(i));
            }

            while (que.Count != 0)
            {
                Transform gottenChildTransform = que.Pop();
                T comp = gottenChildTransform.GetComponent<T>();
                if (comp != null)
                {
                    result.Add(comp);
                    added++;
                }

                int grandChildcount = gottenChildTransform.childCount;
                for (int i = 0; i < grandChildcount; i++)
                {
                    que.Push(gottenChildTransform.GetChild(i));
                }


            }
            ReleaseStack(que);
            return added;
        }
        /// <summary>
        /// limit_type到首次获取之间的Transform不会进行获取,limit_type也不会被获取
        /// </summary>
        public static int GetComponentsInChildrenWithLimit<T>(this Transform t, List<T> results, Type limit_type)
            where T : class
        {
            // Unlike the walk above, t itself is checked, even if it carries limit_type. A child
            // with a limit_type component is never pushed, so neither it nor anything beneath it
            // is searched. For t > A(limit) > B only t is examined, while for t > C > A(limit)
            // both t and C are examined.
            Type type = typeof(T);
            int get_count = 0;
            Stack<Transform> stack = ClaimStack();
            stack.Push(t);

            while (stack.Count != 0)
            {
                var target = stack.Pop();
                T comp = target.GetComponent(type) as T;
                if (comp != null)
                {
                    results.Add(comp);
                    get_count++;
                }

                int child_count = target.childCount;
                for (int index = 0; index < child_count; index++)
                {
                    var child = target.GetChild(index);
                    // The limit test is made on each child before it is pushed, which is why t's
                    // own limit_type component is never tested.
                    if (child.GetComponent(limit_type) == null) 
                    {
                        stack.Push(child);
                    }
                }
            }
            ReleaseStack(stack);
            return get_count;
        }
        /// <summary>
        /// 类似GetComponentsInChildren, 但是会排除t本身,并且一旦获取到对应component则不会深入其子节点
        /// </summary>
        public static int GetFirstNodeChidrenComponents<T>(this Transform t,List<T> results) where T : Component
        {
            // Excludes t and stops at the first match on each branch. A node holding T is added
            // and its children are not pushed, so for t > A(T) > B(T) only A's component is
            // returned. Nodes without T are searched further. Results are appended, and the number
            // of additions is returned.
            Type type = typeof(T);
            int get_count = 0;
            Stack<Transform> stack = ClaimStack();


            int child_count = t.childCount;
            for (int index = 0; index < child_count; index++)
            {
                Transform child = t.GetChild(index);
                stack.Push(child);
            }

            while (stack.Count != 0)
            {
                var target = stack.Pop();
                T comp = target.GetComponent(type) as T;
                if (comp != null)
                {
                    results.Add(comp);
                    get_count++;
                }
                else
                {
                    int temp_child_count = target.childCount;
                    for (int index = 0; index < temp_child_count; index++)
                    {
                        var child = target.GetChild(index);
                        stack.Push(child);
                    }
                }
            }
            ReleaseStack(stack);
            return get_count;
        }
        
        /// <summary>
        /// 对self及其孩子层级进行设置layer
        /// </summary>
        public static int SetLayerAllChildren(this Transform self,int layer)
        {
            // Sets the layer on self and every descendant. Direct children are set as they are
            // pushed, then each popped node sets its own children before pushing them, so each
            // node is written once.
            int count = 0;
            Stack<Transform> stack = ClaimStack();
            int child_count = self.childCount;
            for (int index = 0; index < child_count; index++)
            {
                var child = self.GetChild(index); 
                child.gameObject.layer = layer;
                stack.Push(child);
            }
            // self is set separately because the loops only write the layers of children.
            self.gameObject.layer = layer;
            while (stack.Count != 0)
            {
                var target = stack.Pop();
                child_count = target.childCount;
                for (int index = 0; index < child_count; index++)
                {
                    var child = target.GetChild(index); 
                    child.gameObject.layer = layer;
                    stack.Push(child);
                }
            }
            ReleaseStack(stack);
            return count;
        }
        /// <summary>
        /// Delegates to the Type overload. The as-cast returns null when the named node is missing
        /// or lacks T.
        /// </summary>
        public static T GetChildComponent<T>(this Transform t, string name) where T : Component
        {
            var comp = t.GetChildComponent(name, typeof(T));
            return comp as T;
        }

        /// <summary>
        /// Finds the first descendant with the exact name through the breadth-first
        /// GetChild(string), excluding t itself, and reads the component from that node only. A
        /// later node with the same name that does have the component is not considered.
        /// </summary>
        public static Component GetChildComponent(this Transform t, string name, Type type)
        {
            var trans = t.GetChild(name);
            if (trans == null) return null;
            return trans.GetComponent(type);

        }
        /// <summary>
        /// 销毁一层子节点
        /// </summary>
        public static void DestroyChildren1Depth(this Transform self)
        {
            // Copies the children into an array first, so the loop does not depend on childCount
            // or sibling indexes while objects are being destroyed.
            var lst = self.GetChildren1Depth();
            foreach (var item in lst)
            {
                UnityEngine.Object.Destroy(item.gameObject);
            }
        }
        /// <summary>
        /// Uses the same copy-first pattern, which matters here because DestroyImmediate removes
        /// each child at once and would shift the indexes of the remaining siblings in an
        /// index-based loop.
        /// </summary>
        public static void DestroyImmediateChildren1Depth(this Transform self)
        {
            var lst = self.GetChildren1Depth();
            foreach (var item in lst)
            {
                UnityEngine.Object.DestroyImmediate(item.gameObject);
            }
        }

        /// <summary>
        /// Adds every direct child to c and returns the child count, which equals the number added.
        /// </summary>
        public static int GetChildren1Depth(this Transform t, ICollection<Transform> c)
        {
            int childCount = t.childCount;
            for (int index = 0; index < childCount; index++)
            {
                c.Add(t.GetChild(index));
            }
            return childCount;
        }
        /// <summary>
        /// Adds only the direct children that carry T, but returns childCount, the number of
        /// children examined rather than the number added. GetComponents1DepthChildren returns the
        /// added count instead.
        /// </summary>
        public static int GetChildren1Depth<T>(this Transform t,ICollection<T> collection)
        {
            int childCount = t.childCount;
            for (int index = 0; index < childCount; index++)
            {
                var comp = t.GetChild(index).GetComponent<T>();
                if(comp != null)
                {
                    collection.Add(comp);
                }
            }
            return childCount;
        }
        /// <summary>
        /// 获取一层子节点
        /// </summary>
        public static Transform[] GetChildren1Depth(this Transform self)
        {
            // The array is sized from childCount at the start. An empty array comes back when
            // there are no children.
            Transform[] ret = new Transform[self.childCount];
            for (int i = 0; i < self.childCount; i++)
            {
                ret[i] = self.GetChild(i);
            }
            return ret;
        }
        /// <summary>
        /// 获取一层子节点
        /// </summary>
        /// <param name="self">自身</param>
        /// <param name="name">名字</param>
        /// <returns>符合输入名字的该transform</returns>
        public static Transform GetChild1Depth(this Transform self, string name)
        {
            // The comparison is ordinal, so case matters and "Panel" does not match "panel".
            // Returns the first child in sibling order with that name, or null. Grandchildren are
            // not searched.
            for (int i = 0; i < self.childCount; i++)
            {
                var child = self.GetChild(i);
                if (child.name.Equals(name, StringComparison.Ordinal))
                    return child;
            }
            return null;
        }
        /// <summary>
        /// An existing direct child with that name is returned untouched. Only a newly created
        /// child is passed to init_func, which may be null.
        /// </summary>
        public static Transform GetOrCreateChild1Depth(this Transform t,string name,Action<Transform> init_func)
        {
            var ret = t.GetChild1Depth(name);
            if(ret != null)
            {
                return ret;
            }

            var go = new GameObject(name);
            // Passing false for worldPositionStays keeps the new object's default local values, so
            // it sits at the parent's origin with identity local rotation and unit local scale.
            go.transform.SetParent(t,false);
            init_func?.Invoke(go.transform);
            return go.transform;
        }

        /// <summary>
        /// 获取一层子节点含有的指定组件,找到第一个就返回
        /// </summary>
        public static T GetComponent1DepthChild<T>(this Transform t) where T : Component
        {
            // Returns the component from the lowest-indexed direct child that has T, or null when
            // none does. Deeper nodes are not examined.
            int childCount = t.childCount;
            for (int index = 0; index < childCount; index++)
            {
                T comp = t.GetChild(index).GetComponent<T>();
                if (comp != null)
                {
                    return comp;
                }
            }
            return null;
        }
        /// <summary>
        /// Looks up the direct child by exact name first. The null-conditional returns null when no
        /// child has that name.
        /// </summary>
        public static T GetComponent1DepthChild<T>(this Transform self, string name) where T : class
        {
            var child = self.GetChild1Depth(name);
            return child?.GetComponent<T>();
        }
        /// <summary>
        /// 返回在1层深度,获取的数量
        /// </summary>
        public static int GetComponents1DepthChildren<T>(this Transform self,ICollection<T> result)
        {
            // Counts only successful additions, so the return value can be less than childCount.
            int childCount = self.childCount;
            int added = 0;
            for (int index = 0; index < childCount; index++)
            {
                T comp = self.GetChild(index).GetComponent<T>();
                if (comp != null)
                {
                    result.Add(comp);
                    added++;
                }
            }
            return added;
        }
        /// <summary>
        /// 获取n层深度的孩子节点(包括n层孙节点)
        /// </summary>
        public static Transform GetChild(this Transform self, string name)
        {
            // Breadth-first: every child of a node is compared before any grandchild is dequeued,
            // so the shallowest match wins, and among matches at the same depth the first in
            // sibling order wins. self is only the starting point and is never compared. Returns
            // null when no descendant has the exact name.
            var qe = new Queue<Transform>(10);
            qe.Enqueue(self);
            while (qe.Count > 0)
            {
                var front = qe.Dequeue();
                var child_count = front.childCount;
                for (int i = 0; i < child_count; i++)
                {
                    var child = front.GetChild(i);
                    if (child.name.Equals(name, StringComparison.Ordinal))
                    {
                        return child;
                    }
                    else
                    {
                        qe.Enqueue(child);
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// Same breadth-first search as GetChild(string), but OrdinalIgnoreCase lets "button" match
        /// "Button".
        /// </summary>
        public static Transform GetChildIgnoreCase(this Transform self, string name)
        {
            var qe = new Queue<Transform>(10);
            qe.Enqueue(self);
            while (qe.Count > 0)
            {
                var front = qe.Dequeue();
                var child_count = front.childCount;
                for (int i = 0; i < child_count; i++)
                {
                    var child = front.GetChild(i);
                    if (child.name.Equals(name,  StringComparison.OrdinalIgnoreCase))
                    {
                        return child;
                    }
                    else
                    {
                        qe.Enqueue(child);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 查找在父节点中的组件,并且返回第一个不为空的
        /// </summary>
        public static T GetComponentInParentExcludeSelf<T>(this Transform self) where T : class
        {
            // Starts at self's parent and walks up to the root, returning the T from the nearest
            // ancestor that has one. self's own component is never considered, and a root
            // transform returns null at once.
            for (var p = self; p.parent != null; p = p.parent)
            {
                var component = p.parent.GetComponent<T>();
                if (component != null) return component;
            }
            return null;
        }
        /// <summary>
        /// 增加xy位置的坐标
        /// </summary>
        public static Transform AddWorldXY(this Transform t,Vector2 pos)
        {
            // Adds the offset in world space and keeps world z. For position (1, 2, 5) and pos (3,
            // -1) the result is (4, 1, 5).
            var v = t.position;
            t.position = new Vector3(pos.x + v.x,pos.y + v.y,v.z);
            return t;
        }
        /// <summary>
        /// 设置世界坐标
        /// </summary>
        public static Transform SetWorldXY(this Transform t,Vector2 pos)
        {
            // Overwrites world x and y and keeps world z.
            t.position = new Vector3(pos.x, pos.y, t.position.z);
            return t;
        }
        public static Transform SetWorldZ(this Transform t,float z)
        {
            t.position = t.position.XYN(z);
            return t;
        }
        /// <summary>
        /// 设置本地坐标
        /// </summary>
        public static Transform SetLocalXY(this Transform t, Vector2 pos)
        {
            // Local counterpart of SetWorldXY: x and y are relative to the parent, and local z is
            // kept.
            t.localPosition = new Vector3(pos.x, pos.y, t.localPosition.z);
            return t;
        }
        public static Transform SetLocalXY(this Transform t, float x, float y)
        {
            t.localPosition = new Vector3(x, y, t.localPosition.z);
            return t;
        }
        public static Transform SetLocalX(this Transform t, float xpos)
        {
            t.localPosition = new Vector3(xpos, t.localPosition.y, t.localPosition.z);
            return t;
        }
        public static Transform SetLocalY(this Transform t, float ypos)
        {
            t.localPosition = new Vector3(t.localPosition.x, ypos, t.localPosition.z);
            return t;
        }
        public static Transform SetLocalZ(this Transform t, float zpos)
        {
            t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, zpos);
            return t;
        }
        
        /// <summary>
        /// The Add methods offset the current local value instead of replacing it. For example,
        /// localPosition (1, 0, 0) with AddLocalX(2) becomes (3, 0, 0).
        /// </summary>
        public static Transform AddLocalX(this Transform t, float xpos)
        {
            t.localPosition = new Vector3(t.localPosition.x + xpos, t.localPosition.y, t.localPosition.z);
            return t;
        }
        public static Transform AddLocalY(this Transform t, float ypos)
        {
            t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y + ypos, t.localPosition.z);
            return t;
        }
        public static Transform AddLocalXY(this Transform t, Vector2 delta)
        {
            t.localPosition = new Vector3(t.localPosition.x + delta.x, t.localPosition.y + delta.y, t.localPosition.z);
            return t;
        }
        public static Transform AddLocalZ(this Transform t, float zpos)
        {
            t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, t.localPosition.z + zpos);
            return t;
        }
        /// <summary>
        /// 设置xy缩放
        /// </summary>
        public static Transform SetScale2D(this Transform t, float scale)
        {
            // Applies a uniform scale to x and y only and keeps z. SetScale2D(2) on (1, 1, 3)
            // gives (2, 2, 3).
            t.localScale = new Vector3(scale, scale, t.localScale.z);
            return t;
        }
        public static Transform SetScale2D(this Transform t, float scalex, float scaley)
        {
            t.localScale = new Vector3(scalex, scaley, t.localScale.z);
            return t;
        }
        public static Transform SetScaleXY(this Transform t, Vector2 scale)
        {
            t.localScale = new Vector3(scale.x, scale.y, t.localScale.z);
            return t;
        }
        public static Transform SetScaleX(this Transform t, float xscale)
        {
            t.localScale = new Vector3(xscale, t.localScale.y, t.localScale.z);
            return t;
        }
        public static Transform SetScaleY(this Transform t, float yscale)
        {
            t.localScale = new Vector3(t.localScale.x, yscale, t.localScale.z);
            return t;
        }
        public static Transform SetScaleZ(this Transform t, float zscale)
        {
            t.localScale = new Vector3(t.localScale.x, t.localScale.y, zscale);
            return t;
        }
        public static Transform AddScaleX(this Transform t, float xamount)
        {
            t.localScale = new Vector3(t.localScale.x + xamount, t.localScale.y, t.localScale.z);
            return t;
        }
        /// <summary>
        /// Adds the same amount to x and y scale. For example, (1, 2, 1) with 0.5 becomes (1.5,
        /// 2.5, 1).
        /// </summary>
        public static Transform AddScaleXY(this Transform t, float amount)
        {
            t.localScale = new Vector3(t.localScale.x + amount, t.localScale.y + amount, t.localScale.z);
            return t;
        }
        public static Transform AddRotation(this Transform t,float x_amount,float y_amount,float z_amount)
        {
            // eulerAngles is Unity's reconstruction of the quaternion, so the angles read back may
            // differ from the ones originally set while still describing the same rotation. The
            // deltas are added to those Euler values and the rotation is rebuilt.
            var aeuler = t.localRotation.eulerAngles;
            t.localRotation = Quaternion.Euler(aeuler.x + x_amount, aeuler.y + y_amount, aeuler.z + z_amount);
            return t;
        }
        public static void SetWorldRotationZ(this Transform t,Degree z)
        {
            // Works on world rotation: x and y are taken from the current eulerAngles and only z
            // is replaced.
            var euler = t.rotation.eulerAngles;
            t.rotation = Quaternion.Euler(euler.x,euler.y,z);
        }
        public static void SetRotationZ(this Transform t,Degree z)
        {
            // Local version of SetWorldRotationZ. SetRotationY below does the same for y.
            var euler = t.localRotation.eulerAngles;
            t.localRotation = Quaternion.Euler(euler.x, euler.y, z);
        }
        public static void SetRotationY(this Transform t, Degree y)
        {
            var euler = t.localRotation.eulerAngles;
            t.localRotation = Quaternion.Euler(euler.x, y, euler.z);
        }
        public static void SetRotation(this Transform t,Vector3 rotation)
        {
            // Replaces the whole local rotation. Nothing from the previous rotation is kept.
            t.localRotation = Quaternion.Euler(rotation);
        }
        public static void SetRotation(this Transform t,Degree x,Degree y,Degree z)
        {
            t.localRotation = Quaternion.Euler(x,y,z);
        }
        /// <summary>
        /// 设置X轴朝向,如果拥有IScaleOwner,设置反转而非缩放
        /// </summary>
        public static void SetRotation2D(this Transform t, Vector2 dir)
        {
            // Makes local +x point along dir. For dir.x > 0, the x scale (or the IScaleOwner flip)
            // is made positive and +x is rotated onto dir. Otherwise, including dir.x == 0, x is
            // mirrored and the local -x axis is rotated onto dir, which avoids the 180° turn that
            // dir (-1, 0) would otherwise need. For dir (-1, 1), x is mirrored and
            // FromToRotation(left, dir) gives -45° about z.
            var ownerWithScale = t.GetComponent<IScaleOwner>();
            if (dir.x > 0.0f)
            {
                if(ownerWithScale != null)
                {
                    // The owner applies the flip itself, so localScale is left unchanged on this
                    // path.
                    ownerWithScale.RotateFlipX = 1f;
                }
                else
                {
                    // Abs keeps the scale's magnitude and only sets its sign, so repeated calls
                    // with the same facing do not toggle it.
                    t.SetScaleX(Mathf.Abs(t.localScale.x));
                }
                t.localRotation = Quaternion.FromToRotation(Vector3.right, dir);
            }
            else
            {
                if(ownerWithScale != null)
                {
                    ownerWithScale.RotateFlipX = -1f;
                }
                else
                {
                    t.SetScaleX(-1 * Mathf.Abs(t.localScale.x));
                }
                t.localRotation = Quaternion.FromToRotation(Vector3.left, dir);
            }
        }
        /// <summary>
        /// Applies only the mirroring half of SetRotation2D. The sign of dir.x picks the facing,
        /// dir.y is ignored and the rotation is left as it is. dir.x == 0 counts as facing left.
        /// </summary>
        public static void SetFlip2D(this Transform t, Vector2 dir)
        {
            var ownerWithScale = t.GetComponent<IScaleOwner>();
            if (dir.x > 0.0f)
            {
                if(ownerWithScale != null)
                {
                    ownerWithScale.RotateFlipX = 
                    1f;
                }
                else
                {
                    t.SetScaleX(Mathf.Abs(t.localScale.x));
                }
            }
            else
            { 
                if(ownerWithScale != null)
                {
                    ownerWithScale.RotateFlipX = -1f;
                }
                else
                {
                    t.SetScaleX(-1 * Mathf.Abs(t.localScale.x));
                }
            }
        }
        /// <summary>
        /// Clears only local position. Rotation and scale stay as they are.
        /// </summary>
        public static Transform ResetLocalXYZ(this Transform t)
        {
            t.localPosition = Vector3.zero;
            return t;
        }
        /// <summary>
        /// Resets to identity relative to the parent: zero position, no rotation and unit scale.
        /// </summary>
        public static Transform Reset(this Transform t)
        {
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            return t;
        }
        /// <summary>
        /// Same as Reset but keeps local position.
        /// </summary>
        public static Transform ResetRS(this Transform t)
        {
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            return t;
        }
        /// <summary>
        /// 让transform与另一个保持相同的TRS
        /// </summary>
        public static Transform CopyLocalTRS(this Transform self,Transform src)
        {
            // Copies local values, so self matches src in world space only when both have the same
            // parent.
            self.localPosition = src.localPosition;
            self.localRotation = src.localRotation;
            self.localScale = src.localScale;
            return self;
        }
        /// <summary>
        /// 让当前transform的与上一次的TRS不同,用来强制加入SRBatch
        /// </summary>
        public static void MakeForceSRBatching(this Transform t)
        {
            // Nudges scale by 0.0001 on every axis and rotation by 0.0001 degrees per Euler axis,
            // so the transform differs from its previous state. Repeated calls add up the nudge.
            float diff = 0.0001f;
            t.localScale = new Vector3(t.localScale.x + diff, t.localScale.y + diff, t.localScale.z + diff);
            t.AddRotation(diff,diff,diff);
        }
        /// <summary>
        /// Anchors to the parent's full rectangle with zero offsets, so the rectangle exactly fills
        /// its parent, with the pivot centered.
        /// </summary>
        public static void SetStretchFull(this RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

    }
}
