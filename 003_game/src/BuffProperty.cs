namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum BuffProperty
            {
                /// <summary>
                /// Values 0 to 10 are explicit and contiguous, so the next property would be 11.
                /// Keep existing numbers fixed.
                /// </summary>
                ExploseRange = 0, //爆炸范围

                AnimationDuration = 1, //动画时间

                BulletBounceCount = 2, //子弹反弹次数

                BulletBounceRange = 3, //弹射搜索半径

                HitPower = 4,  //攻击力

                PushDistanceMul = 5, //推动系数

                BulletElimiator = 6, //子弹出界销毁范围系数

                MaxHitTarget    = 7, //最大伤害目标数量

                MoveDistanceAdd = 8,  // 移动距离增幅 -1表示抹去

                CutWeight = 9,//切断权重

                CutWeightTo = 10,//强制打断

            }
        }
    }
}
