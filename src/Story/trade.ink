// Trade (job 7): the merchant joins the camp once, then each visit opens the dealboard. He pays
// 2 to make friends on the first visit, and asks 3 for his trouble on the later ones.
=== trade ===
{ trade == 1:
    ~ ext_NewChar("merchant", "merchant", false)
}
<merchant>{trade == 1:Fine wares for fine travellers. What will you give me?|Back again? It will cost you.}
<DEAL>
dealer:merchant
balance:{trade == 1:2|-3}
sells:fauna,-1
buys:edible>0,1.5
maxBuy:2
maxSell:2
+ [SUCCESS]
    <merchant>A pleasure doing business.
    -> camp
+ [FAIL]
    <merchant>Another time, then.
    -> camp
