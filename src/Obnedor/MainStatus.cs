using System.Collections.Generic;

namespace Obnedor
{
    public class MainStatus : ApiDataBase
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainStatus()
        {
        } // MainStatus()


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="requestData">Request data.</param>
        public MainStatus(MFRequestData requestData) : base(requestData)
        {
            SetData(data);
        } // MainStatus()


        /// <summary>
        /// メンバーID
        /// </summary>
        /// <value>The member.</value>
        public int Member { get; private set; }


        /// <summary>
        /// ニックネーム
        /// </summary>
        /// <value>The nickname.</value>
        public string Nickname { get; private set; }


        /// <summary>
        /// ハート数
        /// </summary>
        /// <value>The heart.</value>
        public int Heart { get; private set; }


        /// <summary>
        /// クリスタル数
        /// </summary>
        /// <value>The crystal.</value>
        public int Crystal { get; private set; }


        /// <summary>
        /// ピースクリスタル数
        /// </summary>
        /// <value>The piece crystal.</value>
        public int PieceCrystal { get; private set; }


        /// <summary>
        /// 招待コード
        /// </summary>
        /// <value>The invite code.</value>
        public string InviteCode { get; private set; }


        /// <summary>
        /// 招待した人数
        /// </summary>
        /// <value>The invited count.</value>
        public int InvitedCount { get; private set; }


        /// <summary>
        /// 招待された人数
        /// </summary>
        /// <value>The invitee.</value>
        public int Invitee { get; private set; }


        /// <summary>
        /// 最終ログイン
        /// </summary>
        /// <value>The last login time.</value>
        public string LastLoginTime { get; private set; }


        /// <summary>
        /// 次のハート回復残り時間
        /// </summary>
        /// <value>The next heart remaining time.</value>
        public int NextHeartRemainingTime { get; private set; }


        /// <summary>
        /// EXPポイント
        /// </summary>
        /// <value>The ex point.</value>
        public int ExPoint { get; private set; }


        /// <summary>
        /// 攻略エリア
        /// </summary>
        /// <value>The max area.</value>
        public int MaxArea { get; private set; }


        /// <summary>
        /// 攻略ステージ
        /// </summary>
        /// <value>The max stage.</value>
        public int MaxStage { get; private set; }


        /// <summary>
        /// New リスト
        /// </summary>
        /// <value>The new list.</value>
        public int NewList { get; private set; }


        /// <summary>
        /// 初期化
        /// </summary>
        /// <value>The init flg.</value>
        public int InitFlg { get; private set; }


        /// <summary>
        /// ログインボーナス
        /// </summary>
        /// <value>The loginbonus.</value>
        public int Loginbonus { get; private set; }


        /// <value>The use piece.</value>
        public int UsePiece { get; private set; }


        /// <summary>
        /// データをセット.
        /// </summary>
        /// <param name="data">Data.</param>
        public void SetData(Dictionary<string, object> data)
        {
            // Every field except usepiece is required; a missing key throws KeyNotFoundException.
            Member = data["member"].ToInt();
            Nickname = data["nickname"].ToString();
            Heart = data["heart"].ToInt();
            Crystal = data["crystal"].ToInt();
            PieceCrystal = data["piece_crystal"].ToInt();
            InviteCode = data["invite_code"].ToString();
            InvitedCount = data["invited_count"].ToInt();
            Invitee = data["invitee"].ToInt();
            LastLoginTime = data["last_login_time"].ToString();
            NextHeartRemainingTime = data["next_heart_remaining_time"].ToInt();
            ExPoint = data["ex_point"].ToInt();
            MaxArea = data["max_area"].ToInt();
            MaxStage = data["max_stage"].ToInt();
            NewList = data["new_list"].ToInt();
            InitFlg = data["init_flg"].ToInt();
            Loginbonus = data["loginbonus"].ToInt();

            // usepiece is optional and stays 0 when it is absent.
            if (data.ContainsKey("usepiece"))
            {
                UsePiece = data["usepiece"].ToInt();
            }

            // A debug switch flips UsePiece between 0 and 1; any other value becomes 0.
            if (Renvotor.DebugTool.REVERSE_USE_PIECE)
            {
                UsePiece = UsePiece == 0 ? 1 : 0;
            }
        } // SetData()

    } // class
}
