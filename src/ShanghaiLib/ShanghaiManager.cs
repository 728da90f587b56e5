/*
 * Lays out a tile-matching board from a binary layout and gives every tile a face so that the
 * board can be cleared. loadDatFile reads tile positions into haiList, and makeLink connects each
 * tile to its side, top, upper-layer and lower-layer neighbours; matMake needs those links, so it
 * must run after loading. matMake first reserves faces for small stacked patterns found by
 * checkStripStacking, checkStrip_L and checkOverlapStaking. It then repeatedly takes free tiles,
 * gives each group of two or four tiles one face and a pair ID, and marks them removed, before
 * reviving every tile. One MyRandom instance drives every choice the manager makes.
 */
using System.Collections.Generic;
using System.Linq;

namespace ShanghaiLib
{

    /// <summary>
    /// Holds the loaded layout in haiList together with the generator and the result of the last
    /// matMake.
    /// </summary>
    public class ShanghaiManager
    {
        /// <summary>
        /// The seed feeds the single MyRandom instance that matMake, checkStrip_L and every shuffle
        /// and pickup call draw from.
        /// </summary>
        public ShanghaiManager(int rand_seed)
        {
            rand = new MyRandom(rand_seed);
        }

        /// <summary>
        /// Reset to empty at the start of matMake and set to a reason whenever matMake returns
        /// false.
        /// </summary>
        public string errorMessage { get; private set; }

        /// <summary>
        /// Counts the stacked patterns reserved during the last matMake; it is zero when none
        /// fitted or when no layout was loaded.
        /// </summary>
        public int StakingNum { get; private set; }

        /// <summary>
        ///     Stacking have a set.
        /// </summary>
        public bool matMake(float set2_rate, int max_stacking, bool easy)
        {
            // The caller's rate is kept because it is still used after stacking, where it moves
            // part of haiMat into haiAct as doubled pair faces.
            var requestedSet2Rate = set2_rate;
            set2_rate = 0.0f;
            // Maps a tile to the face it must receive. The pattern searches skip tiles that are in
            // it, and the dealing loop takes such a tile first, with one free partner, once it
            // becomes free.
            var reserveStacking = new Dictionary<HaiObject, HaiType>();

            errorMessage = string.Empty;

            set2_rate = System.Math.Min(1.0f, set2_rate);
            set2_rate = System.Math.Max(0.0f, set2_rate);
            max_stacking = System.Math.Max(0, max_stacking);

            StakingNum = 0;

            // Without loadDatFile there are no tiles or links to work on.
            if (haiList == null)
            {
                errorMessage = "Not Load datFile";
                return false;
            }

            // 再配置
            haiList.ForEach(x => x.isAlive = true);

            // haiNameMat receives the 27 suited types (three suits, ranks 1 to 9), and haiNameAct
            // receives 9: three dragons, four winds, and one shared type each for flowers and
            // seasons. That makes 36 distinct faces in total.
            var haiNameMat = new List<HaiType>(27);
            var haiNameAct = new List<HaiType>(7);

            // make Hai Name materials
            // col4
            for (ushort i = 1; i <= 9; i++)
            {
                haiNameMat.Add(new HaiType(HaiTypeCategory.Characters, i));
                haiNameMat.Add(new HaiType(HaiTypeCategory.Circlese, i));
                haiNameMat.Add(new HaiType(HaiTypeCategory.Bamboos, i));
            }
            // col2
            haiNameAct.Add(new HaiType(HaiTypeCategory.Dragons, 1));
            haiNameAct.Add(new HaiType(HaiTypeCategory.Dragons, 2));
            haiNameAct.Add(new HaiType(HaiTypeCategory.Dragons, 3));
            for (ushort i = 1; i <= 4; i++)
            {
                haiNameAct.Add(new HaiType(HaiTypeCategory.Winds, i));
            }
            haiNameAct.Add(new HaiType(HaiTypeCategory.Flowers, 1));
            haiNameAct.Add(new HaiType(HaiTypeCategory.Seasons, 1));

            var haiMat = new List<HaiType>();

            var haiAct = new List<HaiType>();

            var pairNum = 0;
            var reserveNum = 0;

            // Each face in haiMat covers four tiles, while reserveNum counts faces covering only
            // two. With 144 tiles, pairNum is 36 and 144 % 4 is 0, so reserveNum is 0. With 130
            // tiles, 130 % 4 = 2 gives one two-tile face, and pairNum stays 32 because reserveNum
            // / 2 is 0.
            pairNum = getHaiCount() / 4;

            reserveNum = (getHaiCount() % 4) / 2 + (int)(pairNum * set2_rate) * 2;

            pairNum -= reserveNum / 2;

            // randomPickup removes each type it draws, so no face can be used for two groups, and
            // more groups than the 36 types cannot be named.
            if (reserveNum + pairNum > haiNameMat.Count + haiNameAct.Count)
            {
                throw new System.ArgumentOutOfRangeException("牌の種類が足りません");
            }
            // About a third of the four-tile faces come from haiNameAct and the rest from the
            // suits, and when one list runs out the other fills in. With 36 groups, actNum is 12
            // and matNum is 24, so all 9 haiNameAct entries are used and 3 more come from the
            // suits.
            var matActRate = 1.0f / 3.0f;
            var matNum = 0;
            var actNum = (int)(pairNum * matActRate);
            matNum = pairNum - actNum;
            // add pair
            for (var i = 0; i < matNum; i++)
            {
                if (haiNameMat.Count > 0)
                    haiMat.Add(randomPickup(haiNameMat, rand));
                else
                    haiMat.Add(randomPickup(haiNameAct, rand));
            }
            for (var i = 0; i < actNum; i++)
            {
                if (haiNameAct.Count > 0)
                    haiMat.Add(randomPickup(haiNameAct, rand));
                else
                    haiMat.Add(randomPickup(haiNameMat, rand));
            }

            // The two-tile faces are split the same way but go into haiAct, which holds faces that
            // each still need exactly one pair of two tiles.
            matNum = 0;
            actNum = (int)(reserveNum * matActRate);
            matNum = reserveNum - actNum;
            // add reserve
            for (var i = 0; i < matNum; i++)
            {
                if (haiNameMat.Count > 0)
                    haiAct.Add(randomPickup(haiNameMat, rand));
                else
                    haiAct.Add(randomPickup(haiNameAct, rand));
            }
            for (var i = 0; i < actNum; i++)
            {
                if (haiNameAct.Count > 0)
                    haiAct.Add(randomPickup(haiNameAct, rand));
                else
                    haiAct.Add(randomPickup(haiNameMat, rand));
            }

            // Outside easy mode, the two seven-tile patterns can be offered only once per board;
            // easy raises the cap to 100.
            var reserveAbsorbLimit = 1;
            if (easy) reserveAbsorbLimit = 100;

            // Each round rescans the whole board, because every placed pattern adds reserved tiles
            // that later searches must avoid. The loop ends early when no pattern fits.
            for (var x = 0; x < max_stacking; x++)
            {
                var stackingChildList = new List<HaiNode>();
                var stackingFrontList = new List<HaiNode>();
                var stackingTripList = new List<HaiNode>();
                var stackingComisList = new List<HaiObject>();

                foreach (var hai in haiList)
                {
                    // chd
                    var stackingOneHai = checkStripStacking(hai, 3, reserveStacking);
                    if (stackingOneHai != null)
                    {
                        stackingChildList.Add(stackingOneHai);
                    }

                    // front
                    var nodeoneHai = checkStripStacking(hai, 2, reserveStacking);
                    if (nodeoneHai != null)
                    {
                        var ret = checkStrip_L(nodeoneHai, reserveStacking);
                        if (ret != null) stackingFrontList.Add(ret);
                    }

                    // layer3
                    stackingOneHai = checkStripStacking(hai, 6, reserveStacking);
                    if (stackingOneHai != null)
                    {
                        stackingTripList.Add(stackingOneHai);
                    }

                    // overlap
                    if (checkOverlapStaking(hai, reserveStacking))
                    {
                        stackingComisList.Add(hai);
                    }
                }

                var absort = new List<StackingType>();

                // A pattern is offered only when candidates exist and haiMat still holds enough
                // four-tile faces: one for Overlap, two for the strips and four for the seven-tile
                // ones. AABB and ABAB are offered only in easy mode.
                if (stackingChildList.Count > 0 && haiMat.Count >= 2 && easy)
                {
                    absort.Add(StackingType.StripAABB);
                    absort.Add(StackingType.StripABAB);
                }
                if (stackingComisList.Count > 0 && haiMat.Count >= 1)
                {
                    absort.Add(StackingType.Overlap);
                }
                if (stackingFrontList.Count > 0 && haiMat.Count >= 2)
                {
                    absort.Add(StackingType.StripABAO);
                }

                if (stackingTripList.Count > 0 && haiMat.Count >= 4 &&
                    reserveAbsorbLimit > 0)
                {
                    absort.Add(StackingType.StripABXXAB);
                    absort.Add(StackingType.StripAAXXBB);

                    reserveAbsorbLimit--;
                }



                if (absort.Count <= 0) break;

                // The choice is uniform over the entries. AABB/ABAB and the two seven-tile
                // patterns each add two entries, so each of those families is twice as likely as
                // Overlap or ABAO.
                StackingType SType2 = absort[rand.Next(absort.Count)];


                StakingNum++;
                switch (SType2)
                {
                    case StackingType.StripABAB:
                    case StackingType.StripAABB:
                        // Walks down from the chosen root, taking a random child at each step, so
                        // the four tiles form a run to the right. AABB assigns faces A, A, B, B
                        // through i / 2, and ABAB assigns A, B, A, B through i % 2.
                        var abAbcd1 = stackingChildList[rand.Next(stackingChildList.Count)];
                        var abaB1 = new HaiType[2];
                        for (var i = 0; i < abaB1.Length; i++)
                        {
                            abaB1[i] = randomPickup(haiMat, rand);
                        }

                        UnityEngine.Debug.Log("AABB =======================OK " + SType2);

                        for (var i = 0; i < 4; i++)
                        {
                            if (i != 0)
                            {
                                var childrenList = abAbcd1.getChildren();
                                abAbcd1 = childrenList[rand.Next(childrenList.Count)];
                            }

                            if (SType2 == StackingType.StripAABB)
                                reserveStacking.Add(abAbcd1.Data, abaB1[i / 2]);
                            else if (SType2 == StackingType.StripABAB)
                                reserveStacking.Add(abAbcd1.Data, abaB1[i % 2]);

                        }

                        break;

                    case StackingType.StripABAO:

                        // Following first children retraces the path checkStrip_L took, so the
                        // fourth node is the tile it attached above the third. Faces go A, B, A,
                        // B, which puts the second B on top of the run's second A.
                        var abAbcd1Front = stackingFrontList[rand.Next(stackingFrontList.Count)];
                        var abaB1Front = new HaiType[2];
                        for (var i = 0; i < abaB1Front.Length; i++)
                        {
                            abaB1Front[i] = randomPickup(haiMat, rand);
                        }
                        for (var i = 0; i < 4; i++)
                        {
                            if (i != 0)
                            {
                                var childrenList = abAbcd1Front.getChildren();
                                abAbcd1Front = childrenList[0];
                            }

                            reserveStacking.Add(abAbcd1Front.Data, abaB1Front[i % 2]);
                        }

                        UnityEngine.Debug.Log("ABAO =======================OK ");
                        break;


                    case StackingType.StripABXXAB:
                    case StackingType.StripAAXXBB:
                        // Walks seven tiles right from the chosen root. The first and last tiles
                        // are always reserved, and an inner tile is reserved only when its abLimit
                        // entry is below 2. cc counts the tiles reserved so far and picks the
                        // face: AAXXBB uses cc / 2 and ABXXAB uses cc % 2.
                        var abAbcd1Trip = stackingTripList[rand.Next(stackingTripList.Count)];
                        var abaB1Trip = new HaiType[2];
                        for (var i = 0; i < abaB1Trip.Length; i++)
                        {
                            abaB1Trip[i] = randomPickup(haiMat, rand);
                        }
                        var abLimit = new int[5];

                        ObnedorTools.NoDoubleRand(abLimit, abLimit.Length, abLimit.Length, rand, 0);

                        var cc = 0;
                        var flg = false;

                        for (var i = 0; i < 7; i++)
                        {
                            flg = false;
                            
                            if (i != 0)
                            {
                                var childrenList = abAbcd1Trip.getChildren();
                                abAbcd1Trip = childrenList[rand.Next(childrenList.Count)];
                            }


                            if (i == 0 || i == 6)
                            {
                                flg = true;
                            }
                            else if (i - 1 >= 0 && abLimit[i - 1] < 2)
                                flg = true;


                            if (flg)
                            {

                                if (SType2 == StackingType.StripAAXXBB)
                                    reserveStacking.Add(abAbcd1Trip.Data, abaB1Trip[cc / 2]);
                                else if (SType2 == StackingType.StripABXXAB)
                                    reserveStacking.Add(abAbcd1Trip.Data, abaB1Trip[cc % 2]);

                                cc++;
                            }



                        }

                        UnityEngine.Debug.Log("StripAAXXBB =======================OK " + SType2);
                        break;


                    case StackingType.Overlap:

                        // Gives one face to a tile and to one random tile directly above it. Each
                        // of the two is later dealt with its own free partner, so the face still
                        // ends up on four tiles.
                        var abaB1Com = randomPickup(haiMat, rand);
                        var abAbcd1Com = stackingComisList[rand.Next(stackingComisList.Count)];

                        reserveStacking.Add(abAbcd1Com, abaB1Com);
                        reserveStacking.Add(abAbcd1Com.linkUp[rand.Next(abAbcd1Com.getLinkCountUp())], abaB1Com);


                        UnityEngine.Debug.Log("Overlap =======================OK ");
                        break;
                }




            }


            // mat make ok
            var matCountForAct = (int)(haiMat.Count * requestedSet2Rate);
            for (var m = 0; m < matCountForAct; m++)
            {
                var r = randomPickup(haiMat, rand);
                haiAct.Add(r);
                haiAct.Add(r);
            }

            randomShuffle(haiAct, rand);


            var pairIdInc = 0;
            // Faces are assigned by repeatedly taking free tiles and marking them removed. Because
            // every group is free at the time it is taken, playing the groups in the order they were
            // assigned always clears the board.
            while (getAliveHaiCount() > 0)
            {
                // Recomputed on every pass, because the tiles removed in the previous pass can
                // free others.
                var selectableHaiList = getSelectableHaiList();
                var addPair = 0;
                HaiType comporArriveHaiType = null;

                var isIgnoreReserve = false;
                var avairableAY = new List<HaiObject>(4);

                // A pair needs at least two free tiles, so with one or none the dealing cannot go
                // on.
                if (selectableHaiList.Length <= 1)
                {
                    errorMessage = string.Format("Not Find Free Hai[{0}/{1}]", pairIdInc * 2, haiList.Count);
                    return false;
                }

                // Shuffling makes both the reserved tile found first and the partners taken below
                // random.
                randomShuffle(selectableHaiList, rand);

                // A free reserved tile takes priority. Only one is handled per pass, and its entry
                // is removed so it is not matched again.
                foreach (var hai in selectableHaiList)
                {
                    if (reserveStacking.ContainsKey(hai))
                    {
                        isIgnoreReserve = true;
                        avairableAY.Add(hai);
                        comporArriveHaiType = reserveStacking[hai];
                        reserveStacking.Remove(hai);
                        break;
                    }
                }

                // 予約
                if (isIgnoreReserve)
                {
                    HaiObject temp = null;

                    // ペドアの確保
                    foreach (var hai in selectableHaiList)
                    {
                        if (reserveStacking.ContainsKey(hai)) continue;
                        if (hai == avairableAY[0]) continue;

                        temp = hai;
                    }

                    if (temp == null)
                    {
                        errorMessage = "All Reserved";
                        return false;
                    }
                    else
                    {
                        avairableAY.Add(temp);
                    }
                }
                else
                {
                    // When both lists are empty while tiles remain, only reserved tiles are left
                    // and nothing can be dealt to a free partner.
                    if (haiAct.Count <= 0 && haiMat.Count <= 0)
                    {
                        errorMessage = "積み込み予約のペアのみが残ってしまった.";
                        return false;
                    }

                    // The group size is 2 or 4 at random while haiAct has faces, and 4 otherwise.
                    // Fewer than four free tiles, or no four-tile faces left, forces a pair of 2.
                    if (haiAct.Count > 0)
                        addPair = (rand.Next(2) + 1) * 2;
                    else
                        addPair = 4;


                    // if NoFixed Hai
                    if (selectableHaiList.Length < 4 || haiMat.Count <= 0)
                    {
                        addPair = 2;
                    }

                    // A pair takes a haiAct face when one is left. Otherwise a four-tile face is
                    // split: its first pair is dealt now, and the face is pushed into haiAct so
                    // its other two tiles come later as another pair.
                    if (addPair == 2)
                    {
                        if (haiAct.Count > 0)
                        {
                            comporArriveHaiType = randomPickup(haiAct, rand);
                        }
                        else
                        {
                            comporArriveHaiType = randomPickup(haiMat, rand);
                            haiAct.Add(comporArriveHaiType);
                        }
                    }
                    else if (addPair == 4)
                    {

                        // All four tiles of this face are dealt in one group.
                        comporArriveHaiType = randomPickup(haiMat, rand);

                    }
                    else
                    {
                        errorMessage = "Yama OOkisugi";
                        return false;
                    }

                    // Only unreserved free tiles are used here, so faces that are already fixed
                    // stay untouched.
                    foreach (var hai in selectableHaiList)
                    {
                        if (!reserveStacking.ContainsKey(hai))
                        {
                            avairableAY.Add(hai);
                            if (avairableAY.Count >= addPair) break;
                        }
                    }

                    if (avairableAY.Count < addPair)
                    {
                        errorMessage = "自由牌から取りきれなかった.";
                        return false;
                    }
                }


                // Tiles in one group share a face and a pair ID. Clearing isAlive takes them out
                // of getAliveHaiCount, which ends the loop once every tile has a face.
                foreach (var hai in avairableAY)
                {
                    hai.type = comporArriveHaiType;
                    hai.isAlive = false;
                    hai.pairID = pairIdInc;
                }

                pairIdInc++;
            }

            // Zero groups means the layout had no tiles.
            if (pairIdInc <= 0)
            {
                errorMessage = "HaiNum Error";
                return false;
            }

            AttachDisplayType();

            // The removal pass only simulated play, so every tile is revived and its selectability
            // is recomputed for the real game.
            haiList.ForEach(x => x.isAlive = true);
            // 積み込みの更新
            haiList.ForEach(x => x.updateIsSelectable());

            return true;
        }

        private void AttachDisplayType()
        {
            // Flowers and seasons each match as a single type, but every tile gets its own display
            // number, counted in haiList order; the third flower tile found shows as Flowers 3.
            ushort flavorsForDisplay = 0;
            ushort seasonForDisplay = 0;

            foreach (var hai in haiList)
            {
                switch (hai.type.Category)
                {
                    case HaiTypeCategory.Characters:
                    case HaiTypeCategory.Bamboos:
                    case HaiTypeCategory.Circlese:
                    case HaiTypeCategory.Winds:
                    case HaiTypeCategory.Dragons:
                        hai.displayType = hai.type;
                        break;
                    case HaiTypeCategory.Flowers:
                        flavorsForDisplay++;
                        hai.displayType = new HaiType(hai.type.Category, flavorsForDisplay);
                        break;
                    case HaiTypeCategory.Seasons:
                        seasonForDisplay++;
                        hai.displayType = new HaiType(hai.type.Category, seasonForDisplay);
                        break;
                }
            }
        }

        /// <summary>
        /// The tile count is byte 32, and each tile then takes four bytes starting at offset 33,
        /// the first three being signed x, y and z. For 144 tiles the records occupy bytes 33 to
        /// 608. Any earlier list is replaced, and the links are built once after all tiles are
        /// read.
        /// </summary>
        public bool loadDatFile(byte[] data)
        {
            haiList = new List<HaiObject>();
            var id = 1;
            var haiNum = getHaiNumFromDatFile(data);
            for (var i = 33; i < haiNum * 4 + 33; i += 4)
            {
                var hai = new HaiObject();
                hai.id = id++;
                hai.x = byteToInt(data[i]);
                hai.y = byteToInt(data[i + 1]);
                hai.z = byteToInt(data[i + 2]);
                haiList.Add(hai);
            }
            // リンク作成
            makeLink();

            return true;
        }

        // バイナリから符号付き整数への変換
        private int byteToInt(byte b)
        {
            // Reads the byte as two's complement: 0 to 127 stay as they are and 128 to 255 become
            // -128 to -1, so 254 gives -2.
            return b > 127 ? b - 255 - 1 : b;
        }

        // 牌リストから重なり判定がない牌を抜き出して返します
        public HaiObject[] getSelectableHaiList(bool isSelectable = true)
        {
            // Passing false returns the tiles that are not selectable instead of the free ones.
            if (haiList == null) return null;

            // 全判定更新
            haiList.ForEach(x => x.updateIsSelectable());

            var select = from hai in haiList
                where hai.isSelectable == isSelectable
                select hai;

            return select.ToArray();
        }

        /// <summary>
        /// Keeps only free tiles whose face ID appears at least twice among the free tiles, that
        /// is, tiles that can be matched right now. With free faces A, A and B, both A tiles are
        /// returned.
        /// </summary>
        public HaiObject[] getGettbleHaiList()
        {
            var select1 = getSelectableHaiList();
            if (select1 == null) return null;

            var select = new List<HaiObject>(select1);
            var kazuPair = new Dictionary<uint, int>();

            // 選択可能バイのIDを抽出して数える
            foreach (var hai in select)
            {
                if (kazuPair.ContainsKey(hai.type.ID)) kazuPair[hai.type.ID]++;
                else kazuPair.Add(hai.type.ID, 1);
            }

            // それぞれ一個しか存在しなかった要素を削除.
            foreach (var pair in kazuPair)
            {
                if (pair.Value <= 1)
                {
                    select.RemoveAll(obj => obj.type.ID == pair.Key);
                }
            }

            return select.ToArray();
        }

        // リンク確認処理
        private void makeLink()
        {
            // Every ordered pair of tiles is compared, which is n squared checks, so each link is
            // stored from both sides. The offsets imply that a tile spans four units in x and y.
            foreach (var myHai in haiList)
            {
                foreach (var hai in haiList)
                {
                    if (myHai == hai) continue; // 自分自身は無視

                    // 高さが同じならならば
                    if (myHai.z == hai.z)
                    {
                        // Y座標察が３以下ならば (少しずれてても良し)
                        if (myHai.y - 3 <= hai.y && myHai.y + 3 >= hai.y)
                        {
                            // 左右側のリンク判定
                            if (myHai.x == hai.x - 4)
                            {
                                myHai.linkRight[myHai.getLinkCountRight()] = hai;
                            }
                            else if (myHai.x - 4 == hai.x)
                            {
                                myHai.linkLeft[myHai.getLinkCountLeft()] = hai;
                            }
                        }
                        // Y座標 上だった場合
                        if (myHai.y > hai.y && myHai.x - 3 <= hai.x && myHai.x + 3 >= hai.x && myHai.y - 4 == hai.y)
                        {
                            if (myHai.getLinkCountTop() < 2)
                                myHai.linkTop[myHai.getLinkCountTop()] = hai;
                        }

                    }
                    // 高さが違ったら.
                    else
                    {
                        // X座標がかさなっていて
                        if (myHai.x <= hai.x + 3 && myHai.x + 4 >= hai.x + 1 &&
                            myHai.y <= hai.y + 3 && myHai.y + 4 >= hai.y + 1)
                            // 高さが違う (1高さが低かったら 上
                            if (myHai.z == hai.z + 1)
                            {
                                myHai.linkDown[myHai.getLinkCountDown()] = hai;
                            }
                            else if (myHai.z == hai.z - 1)
                            {
                                myHai.linkUp[myHai.getLinkCountUp()] = hai;
                            }
                    }
                }
            }
        }

        // ************* Public Function ***********

        public int getHaiCount()
        {
            // Returns 0 before any layout is loaded.
            return haiList == null ? 0 : haiList.Count;
        }

        public int getAliveHaiCount()
        {
            if (haiList == null) return 0;

            var cont = 0;
            foreach (var hai in haiList)
            {
                if (hai.isAlive) cont++;
            }
            return cont;
        }

        // 牌の当たり判定の更新
        public void updateSelectable()
        {
            if (haiList != null) haiList.ForEach(x => x.updateIsSelectable());
        }

        // ===================


        private HaiNode checkStripStacking(HaiObject hai, int mark_depth, Dictionary<HaiObject, HaiType> reserve_list, HaiNode parent = null)
        {
            // check mark hai
            foreach (var hai2 in reserve_list)
            {
                // A reserved tile ends the branch at once, so no chain passes through it.
                if (hai2.Key == hai) return null;
            }
            // Builds a tree of right-linked tiles from hai. A node that reaches mark_depth is kept
            // as a leaf, and a shallower node left without children is detached from its parent,
            // so every remaining branch reaches mark_depth. The root returns null when no branch
            // survives.
            var node = new HaiNode(hai);

            if (parent == null) parent = node;
            else parent.addChild(node);


            // Returning null here still leaves the node attached, since it was already added to
            // its parent above.
            if (node.Depth >= mark_depth) return null;

            for (var i = 0; i < hai.getLinkCountRight(); i++)
            {
                checkStripStacking(hai.linkRight[i], mark_depth, reserve_list, node);
            }

            if (node.getChildren().Count <= 0)
            {
                if (parent != node)
                {
                    parent.remodeChild(node);
                }
                else
                    return null;
            }

            return node;
        }

        private HaiNode checkStrip_L(HaiNode node, Dictionary<HaiObject, HaiType> reserve_list)
        {
            // Steps down first children twice to reach the third tile of the chain.
            HaiNode list = node;

            for (var i = 0; i < 3; i++)
            {
                if (i != 0)
                {
                    var childrenList = list.getChildren();
                    list = childrenList[0];
                }
            }
            // The chain is kept only if that tile has an unreserved tile above it. One of its
            // linkUp tiles is chosen at random and added as its child.
            var isGetChild = checkOverlapStaking(list.Data, reserve_list);

            if (isGetChild)
            {
                var get = rand.Next(list.Data.getLinkCountUp());

                var childNode = new HaiNode(list.Data.linkUp[get]);
                list.addChild(childNode);
            }
            else
                return null;


            return node;
        }

        private bool checkOverlapStaking(HaiObject hai, Dictionary<HaiObject, HaiType> reserve_list)
        {
            // Returns true only when hai has at least one tile above it and neither hai nor any
            // tile above it is reserved.
            var isAbsoluteMat = true;

            foreach (var hai2 in reserve_list)
            {
                if (hai2.Key == hai)
                {
                    isAbsoluteMat = false;
                }

                for (var i = 0; i < hai.getLinkCountUp(); i++)
                {
                    if (hai2.Key == hai.linkUp[i])
                    {
                        isAbsoluteMat = false;
                    }
                }
            }

            if (hai.getLinkCountUp() <= 0)
            {
                isAbsoluteMat = false;
            }



            return isAbsoluteMat;
        }


        public void SetRandomSeed(int seed)
        {
            // Changes the seed of the generator shared by every random draw in this class.
            rand.Seed = seed;
        }

        public static List<T> randomShuffle<T>(List<T> list, MyRandom rand)
        {
            // Shuffles in place from the end (Fisher–Yates) and returns the same list, not a copy.
            var n = list.Count;
            while (n > 1)
            {
                n--;
                var k = rand.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }

            return list;
        }

        public static T[] randomShuffle<T>(T[] array, MyRandom rand)
        {
            // The same in-place shuffle, for arrays.
            var n = array.Length;
            while (n > 1)
            {
                n--;
                var k = rand.Next(n + 1);
                var value = array[k];
                array[k] = array[n];
                array[n] = value;
            }

            return array;
        }

        public static T randomPickup<T>(List<T> list, MyRandom rand)
        {
            // Draws a random element and removes it, so each entry is used at most once.
            // List.Remove drops the first equal element, which for duplicated faces in haiAct may
            // sit at another index but holds the same value.
            var index = rand.Next(list.Count);
            var t = list[index];
            list.Remove(t);
            return t;
        }

        /// <summary>
        /// The count is a single byte, so a layout holds at most 255 tiles.
        /// </summary>
        public static int getHaiNumFromDatFile(byte[] bytes)
        {
            // 取得
            return bytes[32];
        }

        /// <summary>
        /// Stays null until loadDatFile runs; while it is null, matMake fails and the query methods
        /// return null or 0.
        /// </summary>
        public List<HaiObject> haiList;

        /// <summary>
        /// The generator shared by matMake, checkStrip_L and every shuffle or pickup call made from
        /// this class.
        /// </summary>
        private MyRandom rand;
    }
}
