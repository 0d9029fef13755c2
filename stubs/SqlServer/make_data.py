#!/usr/bin/env python3
# Builds pubmed.sql, the schema and data the SQL Server stand-in seeds PostgreSQL with, from the
# PubMed stand-in's articles (../PubMed/articles.txt): one Extract row per article, its title and
# abstract sentences, their vocabulary and the tf-idf weight of every word in every sentence
# (FullIndexTfIdf: raw tf-idf; FullIndexTfIdf2: the same weights normalized per sentence).
import math, os, re
from collections import Counter

here = os.path.dirname(os.path.abspath(__file__))
stop = set("a about after an and are as at be been by for from has have in into is it its of on or that the their this to was were which with".split())
articles = [l.rstrip("\n").split("\t") for l in open(os.path.join(here, "../PubMed/articles.txt"), encoding="utf-8") if l.strip()]

sentences = []
for pmid, title, abstract in articles:
    for text in [title] + [s for s in re.split(r"(?<=\.)\s+", abstract) if s]:
        sentences.append((len(sentences) + 1, int(pmid), text))
words = [[w for w in re.findall(r"[a-z0-9]+", text.lower()) if len(w) > 1 and w not in stop] for _, _, text in sentences]
df = Counter(w for ws in words for w in set(ws))
vocab = {w: i + 1 for i, w in enumerate(sorted(df))}
freq = Counter(w for ws in words for w in ws)

def q(s):
    return "'" + s.replace("'", "''") + "'"

out = ["DROP TABLE IF EXISTS extract, sentence, vocabulary, fullindextfidf, fullindextfidf2;",
       "CREATE TABLE extract (pmid integer PRIMARY KEY, title text, abstract text);",
       "CREATE TABLE sentence (sid integer PRIMARY KEY, pmid integer NOT NULL, text text);",
       "CREATE TABLE vocabulary (vid integer PRIMARY KEY, word text NOT NULL, freq integer NOT NULL);",
       "CREATE TABLE fullindextfidf (sid integer NOT NULL, vid integer NOT NULL, tfidf double precision NOT NULL);",
       "CREATE TABLE fullindextfidf2 (sid integer NOT NULL, vid integer NOT NULL, tfidf double precision NOT NULL);"]
out += ["INSERT INTO extract VALUES (%s, %s, %s);" % (pmid, q(title), q(abstract)) for pmid, title, abstract in articles]
out += ["INSERT INTO sentence VALUES (%d, %d, %s);" % (sid, pmid, q(text)) for sid, pmid, text in sentences]
out += ["INSERT INTO vocabulary VALUES (%d, %s, %d);" % (vid, q(w), freq[w]) for w, vid in sorted(vocab.items(), key=lambda x: x[1])]
for (sid, _, _), ws in zip(sentences, words):
    tfidf = {w: c * math.log(len(sentences) / df[w]) for w, c in Counter(ws).items()}
    norm = math.sqrt(sum(v * v for v in tfidf.values())) or 1.0
    for w, v in sorted(tfidf.items()):
        out.append("INSERT INTO fullindextfidf VALUES (%d, %d, %.6f);" % (sid, vocab[w], v))
        out.append("INSERT INTO fullindextfidf2 VALUES (%d, %d, %.6f);" % (sid, vocab[w], v / norm))
open(os.path.join(here, "pubmed.sql"), "w", encoding="utf-8").write("\n".join(out) + "\n")
print("%d articles, %d sentences, %d words" % (len(articles), len(sentences), len(vocab)))
