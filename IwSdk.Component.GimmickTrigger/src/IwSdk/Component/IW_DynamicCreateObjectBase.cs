using IwSdk.Component.Gimmick;
using UnityEngine;

namespace IwSdk.Component
{
    /// <summary>
    /// Base of the objects created at run time and shared with the other players. The creating
    /// client leaves what it asked for (DynamicObjectBuffer) in parameter_; once the object's
    /// network entity is ready its entity delegate is called. On deletion a subclass may keep the
    /// object (IsDestroy false) and only drop its sync.
    /// </summary>
    public class IW_DynamicCreateObjectBase : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate void EntityDelegate(IW_DynamicCreateObjectBase rThis);

        // 作成を頼んだ時のパラメータ
        public class DynamicObjectBuffer
        {
            public ulong entityID_ = 0;
            public string str_ = "";
            public int[] i32_ = null;
            public ulong ui64_ = 0;
            public EntityDelegate entityDelegate_ = null;
        }

        //--------------------------------------------------------------
        public DynamicObjectBuffer parameter_ = null;

        [SerializeField] IW_GimmickActionCluster destroyAction_ = null;    //破棄する時のアクション

        EntityDelegate entityDelegate_ = null;

        //--------------------------------------------------------------
        // 削除時にオブジェクトごと消すか
        public bool IsDestroy { get; protected set; } = true;
        public ulong AuthorId { get; set; } = 0;                    //作成したユーザーのキャラクターID
        public bool IsWaitingEntity { get; private set; } = false;  //エンティティの準備待ち

        //--------------------------------------------------------------
        public void SetEntityDelegate(EntityDelegate delg)
        {
            entityDelegate_ = delg;
        }

        // 作成されてエンティティ待ちに入った
        public void InCheckAwake()
        {
            IsWaitingEntity = true;
        }

        // エンティティが準備できた
        public void CallEntityDelegate()
        {
            IsWaitingEntity = false;
            entityDelegate_?.Invoke(this);
        }

        // 削除される。残すならサブクラスでIsDestroyをfalseにする
        public virtual void CallDeleteDelegate()
        {
        }

        //--------------------------------------------------------------
        public IW_GimmickActionCluster GetDestroyAction()
        {
            return destroyAction_;
        }
    }
}
