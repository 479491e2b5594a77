// Stand-in for Active Directory's LDAP interface: the users of users.json, bind and search only.
const ldap = require('ldapjs')
const users = require('./users.json')

const server = ldap.createServer({ strictDN: false })

server.bind('', (req, res, next) => {
  const name = String(req.dn).toLowerCase()
  const user = users.find(u => [String(ldap.parseDN(u.dn)), u.attributes.userPrincipalName]
    .some(n => n.toLowerCase() === name))
  if (!user || user.haslo !== req.credentials) {
    return next(new ldap.InvalidCredentialsError())
  }
  res.end()
})

server.search('', (req, res) => {
  for (const u of users) {
    const dn = ldap.parseDN(u.dn)
    if ((req.baseObject.equals(dn) || req.baseObject.parentOf(dn)) && req.filter.matches(u.attributes)) {
      res.send({ dn: u.dn, attributes: u.attributes })
    }
  }
  res.end()
})

server.listen(process.env.PORT || 3890, '127.0.0.1', () => console.log('AD stand-in listening at ' + server.url))
