// Stand-in for a MongoDB server (mongod), which cannot be installed on these machines.
// A small in-memory server on 127.0.0.1 speaking the MongoDB wire protocol (OP_QUERY handshake, OP_MSG commands)
// for the commands MongoDB.Driver 2.30 sends for the project's data store (012_Dashboard) and Datatool (029).
// Documents keep their BSON types; queries, projections and aggregations are evaluated by mingo.
// Start: node server.js [--port 27017] [--file data.json]   (--file: load from and save to an Extended JSON file)
'use strict';
const net = require('net');
const fs = require('fs');
const BSON = require('bson');
const { ObjectId, Long, EJSON } = BSON;
const mingo = require('mingo');
const { update: applyUpdate } = require('mingo/updater');
const { resolve } = require('mingo/util');

const argv = process.argv.slice(2);
const arg = (name, def) => (argv.indexOf(name) >= 0 ? argv[argv.indexOf(name) + 1] : def);
const port = Number(arg('--port', 27017));
const dataFile = arg('--file');
const readOpts = { promoteValues: false };

const dbs = new Map(); // db name -> Map(collection name -> { docs: Map(_id key -> document), indexes: [] })
const cursors = new Map(); // cursor id -> { ns, docs, id }
let nextCursor = 1, nextRequest = 1, nextConnection = 1;

// ---- values: stored documents keep BSON wrappers (Int32/Double/Long); mingo sees a plain view of them ----
const plain = v => {
  if (v === null || typeof v !== 'object') return v;
  if (Array.isArray(v)) return v.map(plain);
  if (v._bsontype === 'Int32' || v._bsontype === 'Double') return v.value;
  if (v._bsontype === 'Long') return v.toNumber();
  if (v._bsontype || v instanceof Date || v instanceof RegExp || Buffer.isBuffer(v)) return v;
  const o = {};
  for (const k of Object.keys(v)) o[k] = plain(v[k]);
  return o;
};
const views = new WeakMap();
const view = d => views.get(d) || (views.set(d, plain(d)), views.get(d));
const num = v => Number(plain(v)) || 0;
const key = id => EJSON.stringify(plain(id));
const clone = d => BSON.deserialize(BSON.serialize(d), readOpts);
const isDoc = v => v !== null && typeof v === 'object' && Object.getPrototypeOf(v) === Object.prototype;
const isOps = u => Object.keys(u).some(k => k[0] === '$');
const fail = (code, codeName, msg) => Object.assign(new Error(msg), { code, codeName });

function coll(db, name, create) {
  let d = dbs.get(db);
  if (!d && create) dbs.set(db, (d = new Map()));
  let c = d && d.get(name);
  if (!c && create) d.set(name, (c = { docs: new Map(), indexes: [{ v: 2, key: { _id: 1 }, name: '_id_' }] }));
  return c;
}

function select(c, filter, sort) {
  if (!c) return [];
  const q = new mingo.Query(plain(filter || {}));
  let docs = [...c.docs.values()].filter(d => q.test(view(d)));
  if (sort && Object.keys(sort).length) {
    const back = new Map(docs.map(d => [view(d), d]));
    docs = mingo.find([...back.keys()], {}).sort(plain(sort)).all().map(v => back.get(v));
  }
  return docs;
}

const project = (docs, spec) => (spec && Object.keys(spec).length ? mingo.find(docs, {}, plain(spec)).all() : docs);

// applies an update document (operators or replacement) and stores the result; returns the new document
function modify(c, d, u) {
  let nd;
  if (!isOps(u)) {
    const { _id, ...rest } = u;
    nd = { _id: d._id, ...rest };
  } else {
    const { $setOnInsert, ...ops } = u;
    const arith = ['$inc', '$mul', '$min', '$max'].some(k => k in ops);
    nd = arith ? plain(d) : clone(d);
    applyUpdate(nd, arith ? plain(ops) : ops);
  }
  c.docs.set(key(d._id), nd);
  return nd;
}

// upsert: the new document starts from the filter's equality fields
function eqFields(q, out) {
  for (const [k, v] of Object.entries(q || {})) {
    if (k === '$and') v.forEach(x => eqFields(x, out));
    else if (k[0] !== '$' && !(isDoc(v) && isOps(v))) applyUpdate(out, { $set: { [k]: v } });
    else if (isDoc(v) && '$eq' in v) applyUpdate(out, { $set: { [k]: v.$eq } });
  }
  return out;
}
function upsert(c, q, u) {
  let d;
  if (isOps(u)) {
    const { $setOnInsert, ...ops } = u;
    d = eqFields(q, {});
    if ($setOnInsert) ops.$set = { ...ops.$set, ...$setOnInsert };
    const arith = ['$inc', '$mul', '$min', '$max'].some(k => k in ops);
    applyUpdate(d, arith ? plain(ops) : ops);
  } else d = { ...u };
  if (d._id === undefined) d = { _id: eqFields(q, {})._id ?? new ObjectId(), ...d };
  c.docs.set(key(d._id), d);
  return d;
}

// cursor batches: default first batch 101 documents, later batches up to about 8 MB
function batch(cur, size, first) {
  const max = size > 0 ? size : first ? 101 : Infinity;
  let n = 0, bytes = 0;
  while (n < cur.docs.length && n < max && bytes < 8e6) bytes += BSON.calculateObjectSize(cur.docs[n++]);
  const out = cur.docs.splice(0, n);
  let id = Long.ZERO;
  if (cur.docs.length && !cur.single) {
    if (!cur.id) cursors.set((cur.id = Long.fromNumber(nextCursor++)).toString(), cur);
    id = cur.id;
  } else if (cur.id) cursors.delete(cur.id.toString());
  return { cursor: { [first ? 'firstBatch' : 'nextBatch']: out, id, ns: cur.ns }, ok: 1 };
}

const hello = () => ({
  helloOk: true, ismaster: true, isWritablePrimary: true, maxBsonObjectSize: 16777216, maxMessageSizeBytes: 48000000,
  maxWriteBatchSize: 100000, localTime: new Date(), logicalSessionTimeoutMinutes: 30, connectionId: 1,
  minWireVersion: 0, maxWireVersion: 17, readOnly: false, ok: 1,
});

const commands = {
  hello, ismaster: hello,
  ping: () => ({ ok: 1 }),
  listcollections(cmd, db) {
    const names = [...(dbs.get(db) || new Map()).keys()];
    let docs = names.map(name => ({ name, type: 'collection', options: {}, info: { readOnly: false }, idIndex: { v: 2, key: { _id: 1 }, name: '_id_' } }));
    if (cmd.filter) docs = mingo.find(docs, plain(cmd.filter)).all();
    return batch({ ns: `${db}.$cmd.listCollections`, docs }, num(cmd.cursor && cmd.cursor.batchSize), true);
  },
  create(cmd, db) {
    if (coll(db, cmd.create)) throw fail(48, 'NamespaceExists', `Collection ${db}.${cmd.create} already exists.`);
    coll(db, cmd.create, true);
    return { ok: 1 };
  },
  drop(cmd, db) {
    const c = coll(db, cmd.drop);
    if (c) dbs.get(db).delete(cmd.drop);
    return { ns: `${db}.${cmd.drop}`, nIndexesWas: c ? c.indexes.length : 0, ok: 1 };
  },
  createindexes(cmd, db) {
    const created = !coll(db, cmd.createIndexes);
    const c = coll(db, cmd.createIndexes, true), before = c.indexes.length;
    for (const ix of cmd.indexes) if (!c.indexes.some(x => x.name === ix.name)) c.indexes.push({ v: 2, ...ix });
    return { createdCollectionAutomatically: created, numIndexesBefore: before, numIndexesAfter: c.indexes.length, ok: 1 };
  },
  insert(cmd, db) {
    const c = coll(db, cmd.insert, true), writeErrors = [];
    let n = 0;
    for (const [index, doc] of (cmd.documents || []).entries()) {
      const d = doc._id === undefined ? { _id: new ObjectId(), ...doc } : doc;
      if (c.docs.has(key(d._id))) {
        writeErrors.push({ index, code: 11000, errmsg: `E11000 duplicate key error collection: ${db}.${cmd.insert} index: _id_ dup key: { _id: ${key(d._id)} }` });
        if (cmd.ordered !== false) break;
      } else (c.docs.set(key(d._id), d), n++);
    }
    return writeErrors.length ? { n, writeErrors, ok: 1 } : { n, ok: 1 };
  },
  update(cmd, db) {
    const upserted = [];
    let c = coll(db, cmd.update), n = 0, nModified = 0;
    for (const [index, u] of (cmd.updates || []).entries()) {
      const hits = select(c, u.q);
      for (const d of u.multi ? hits : hits.slice(0, 1)) (modify(c, d, u.u), n++, nModified++);
      if (!hits.length && u.upsert) (upserted.push({ index, _id: upsert((c = coll(db, cmd.update, true)), u.q, u.u)._id }), n++);
    }
    return upserted.length ? { n, nModified, upserted, ok: 1 } : { n, nModified, ok: 1 };
  },
  findandmodify(cmd, db) {
    const name = cmd.findAndModify || cmd.findandmodify, c = coll(db, name);
    const [d] = select(c, cmd.query, cmd.sort);
    let value = null, lastErrorObject = { n: 0, updatedExisting: false };
    if (d && cmd.remove) (c.docs.delete(key(d._id)), (value = d), (lastErrorObject = { n: 1 }));
    else if (d && cmd.update) {
      const nd = modify(c, d, cmd.update);
      value = cmd.new ? nd : d;
      lastErrorObject = { n: 1, updatedExisting: true };
    } else if (cmd.upsert && cmd.update) {
      const nd = upsert(coll(db, name, true), cmd.query, cmd.update);
      if (cmd.new) value = nd;
      lastErrorObject = { n: 1, updatedExisting: false, upserted: nd._id };
    }
    if (value && cmd.fields) value = project([value], cmd.fields)[0];
    return { lastErrorObject, value, ok: 1 };
  },
  delete(cmd, db) {
    const c = coll(db, cmd.delete);
    let n = 0;
    for (const x of cmd.deletes || []) {
      const hits = select(c, x.q);
      for (const d of num(x.limit) === 1 ? hits.slice(0, 1) : hits) (c.docs.delete(key(d._id)), n++);
    }
    return { n, ok: 1 };
  },
  find(cmd, db) {
    const skip = num(cmd.skip), limit = num(cmd.limit);
    let docs = select(coll(db, cmd.find), cmd.filter, cmd.sort);
    docs = project(docs.slice(skip, limit ? skip + Math.abs(limit) : undefined), cmd.projection);
    return batch({ ns: `${db}.${cmd.find}`, docs, single: cmd.singleBatch === true || limit < 0 }, num(cmd.batchSize), true);
  },
  getmore(cmd) {
    const cur = cursors.get(String(cmd.getMore));
    if (!cur) throw fail(43, 'CursorNotFound', `cursor id ${cmd.getMore} not found`);
    return batch(cur, num(cmd.batchSize), false);
  },
  killcursors(cmd) {
    const ids = cmd.cursors || [], known = ids.filter(id => cursors.delete(String(id)));
    return { cursorsKilled: known, cursorsNotFound: ids.filter(id => !known.includes(id)), cursorsAlive: [], cursorsUnknown: [], ok: 1 };
  },
  count(cmd, db) {
    const skip = num(cmd.skip), limit = num(cmd.limit);
    const n = Math.max(0, select(coll(db, cmd.count), cmd.query).length - skip);
    return { n: limit ? Math.min(n, Math.abs(limit)) : n, ok: 1 };
  },
  distinct(cmd, db) {
    const values = new Map();
    for (const d of select(coll(db, cmd.distinct), cmd.query)) {
      const v = resolve(d, cmd.key);
      for (const x of Array.isArray(v) ? v : [v]) if (x !== undefined && !values.has(key(x))) values.set(key(x), x);
    }
    return { values: [...values.values()], ok: 1 };
  },
  aggregate(cmd, db) {
    const c = typeof cmd.aggregate === 'string' ? coll(db, cmd.aggregate) : null;
    const docs = mingo.aggregate(c ? [...c.docs.values()].map(view) : [], plain(cmd.pipeline || []));
    return batch({ ns: `${db}.${cmd.aggregate}`, docs }, num(cmd.cursor && cmd.cursor.batchSize), true);
  },
};
const writes = new Set(['create', 'drop', 'createindexes', 'insert', 'update', 'findandmodify', 'delete']);

function run(cmd, db) {
  const name = Object.keys(cmd)[0] || '';
  const handler = commands[name.toLowerCase()];
  try {
    if (!handler) throw fail(59, 'CommandNotFound', `no such command: '${name}'`);
    const reply = handler(cmd, db || 'test');
    if (writes.has(name.toLowerCase())) save();
    return reply;
  } catch (e) {
    return { ok: 0, errmsg: e.message, code: e.code || 2, codeName: e.codeName || 'BadValue' };
  }
}

// ---- persistence (optional): the whole store as canonical Extended JSON ----
let saveTimer = null;
function save(now) {
  if (!dataFile || (saveTimer && !now)) return;
  const write = () => {
    saveTimer = null;
    const out = {};
    for (const [db, colls] of dbs) {
      out[db] = {};
      for (const [name, c] of colls) out[db][name] = { indexes: c.indexes, docs: [...c.docs.values()] };
    }
    fs.writeFileSync(dataFile, EJSON.stringify(out, { relaxed: false }));
  };
  if (now) (clearTimeout(saveTimer), write());
  else saveTimer = setTimeout(write, 200);
}
if (dataFile && fs.existsSync(dataFile)) {
  for (const [db, colls] of Object.entries(EJSON.parse(fs.readFileSync(dataFile, 'utf8'), { relaxed: false })))
    for (const [name, { indexes, docs }] of Object.entries(colls)) {
      const c = coll(db, name, true);
      c.indexes = indexes;
      for (const d of docs) c.docs.set(key(d._id), d);
    }
}
for (const sig of ['SIGINT', 'SIGTERM']) process.on(sig, () => (dataFile && save(true), process.exit(0)));

// ---- wire protocol ----
function header(len, responseTo, opCode) {
  const h = Buffer.alloc(16);
  h.writeInt32LE(len, 0), h.writeInt32LE(nextRequest++, 4), h.writeInt32LE(responseTo, 8), h.writeInt32LE(opCode, 12);
  return h;
}

function handle(sock, msg) {
  const requestID = msg.readInt32LE(4), opCode = msg.readInt32LE(12);
  if (opCode === 2013) { // OP_MSG: flags, kind-0 body, kind-1 document sequences, optional checksum
    const flags = msg.readUInt32LE(16), end = msg.length - (flags & 1 ? 4 : 0);
    let p = 20, cmd = {};
    const seqs = [];
    while (p < end) {
      const kind = msg[p++], len = msg.readInt32LE(p);
      if (kind === 0) cmd = BSON.deserialize(msg.subarray(p, p + len), readOpts);
      else {
        const z = msg.indexOf(0, p + 4), docs = [];
        for (let q = z + 1; q < p + len; q += msg.readInt32LE(q)) docs.push(BSON.deserialize(msg.subarray(q, q + msg.readInt32LE(q)), readOpts));
        seqs.push([msg.toString('utf8', p + 4, z), docs]);
      }
      p += len;
    }
    for (const [id, docs] of seqs) cmd[id] = docs;
    const reply = BSON.serialize(run(cmd, cmd.$db), { ignoreUndefined: true });
    if (flags & 2) return; // moreToCome: no reply wanted
    sock.write(Buffer.concat([header(21 + reply.length, requestID, 2013), Buffer.alloc(5), reply]));
  } else if (opCode === 2004) { // legacy OP_QUERY, used by the driver for its first hello/isMaster
    const z = msg.indexOf(0, 20), ns = msg.toString('utf8', 20, z), p = z + 9;
    let cmd = BSON.deserialize(msg.subarray(p, p + msg.readInt32LE(p)), readOpts);
    if (cmd.$query) cmd = cmd.$query;
    const doc = ns.endsWith('.$cmd') ? run(cmd, ns.slice(0, -5)) : { $err: 'OP_QUERY is only supported for commands', code: 352, ok: 0 };
    const reply = BSON.serialize(doc, { ignoreUndefined: true }), fields = Buffer.alloc(20);
    fields.writeInt32LE(1, 16); // responseFlags 0, cursorID 0, startingFrom 0, numberReturned 1
    sock.write(Buffer.concat([header(36 + reply.length, requestID, 1), fields, reply]));
  } else sock.destroy();
}

net.createServer(sock => {
  const connectionId = nextConnection++;
  let chunks = [], have = 0;
  sock.on('error', () => {});
  sock.on('data', chunk => {
    chunks.push(chunk), (have += chunk.length);
    while (have >= 4) {
      if (chunks[0].length < 4) chunks = [Buffer.concat(chunks)];
      const len = chunks[0].readInt32LE(0);
      if (have < len) break;
      const all = chunks.length > 1 ? Buffer.concat(chunks) : chunks[0];
      chunks = all.length > len ? [all.subarray(len)] : [];
      have -= len;
      try {
        handle(sock, all.subarray(0, len));
      } catch (e) {
        console.error(`connection ${connectionId}: ${e.message}`);
        sock.destroy();
      }
    }
  });
}).listen(port, '127.0.0.1', () => console.log(`MongoDB stand-in listening on 127.0.0.1:${port}`));
